/*
 * Checks the tooltip of a locked boost in the world scene. A bare boost checkbox is built and
 * tapped, and the tooltip's title, formatted text and full scale are read once its grow-in has
 * run. Escape closes the first opening and must leave the scene on the world. The same view is
 * then reopened and closed by a pointer press, after which Escape, with no tooltip open, moves on
 * to the locker room.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Notifications
{
    public class TooltipPopupTests
    {
        /// <summary>A level popup's boost checkbox, with the children it finds.</summary>
        public static GameObject LockedBoost()
        {
            GameObject box = new GameObject("BoostCheckbox");
            new GameObject("Checkbox").AddComponent<UICheckbox>().transform.parent = box.transform;
            new GameObject("Quantity").AddComponent<TextMesh>().transform.parent = box.transform;
            // Both children are parented before BoostCheckbox is added, so they already exist when
            // the component is put on the box; EXTRA_MOVES is the boost whose locked tooltip is
            // checked.
            box.AddComponent<BoostCheckbox>().BoostType = GameBoost.EXTRA_MOVES;
            return box;
        }

        /// <summary>Taps the boost and runs until the tooltip has grown in and takes input.</summary>
        public static TooltipPopupView TapForTooltip(GameObject box)
        {
            box.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<TooltipPopupView>() != null, 1));
            TooltipPopupView view = Object.FindObjectOfType<TooltipPopupView>();
            // The predicate never holds, so this runs the game for the full 0.7 seconds given to
            // the grow-in; the result is ignored.
            GameHost.RunUntil(() => false, 0.7f);
            return view;
        }

        [Fact]
        public void ALockedBoostShowsItsTooltipWhichBackOrATapCloses()
        {
            GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            Application.LoadLevel("world");
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "world"));
            GameObject box = LockedBoost();

            TooltipPopupView view = TapForTooltip(box);
            Assert.Equal(TextResource.GetString("levelPopup.levelGoal.boosterLockedTooltip.title"), view.Title.text);
            Assert.Equal(TextResource.GetStringFormat("levelPopup.levelGoal.boosterLockedTooltip.text", 9), view.Text.text);
            // A local scale of one shows the grow-in has finished.
            Assert.Equal(Vector3.one, view.Panel.transform.localScale);
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(GameHost.RunUntil(() => !view.gameObject.activeSelf, 1));
            Assert.Equal("world", Application.loadedLevelName);

            // Reopening yields the very same view, hidden and shown again rather than made anew.
            Assert.Same(view, TapForTooltip(box));
            EngineHost.SetPointer(new Vector3(10, 10, 0), true);
            Assert.True(GameHost.RunUntil(() => !view.gameObject.activeSelf, 1));
            EngineHost.SetPointer(new Vector3(10, 10, 0), false);
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "locker_room", 2));
        }
    }
}
