/*
 * Drives the back key through the History stack of a hosted game. A pause screen built by
 * MakePauseScreen is opened with P and closed with Escape. A NavigatePopup step is pushed by hand
 * to show when Escape pops a step, when it has to wait, and where the player goes once no steps
 * are left.
 */
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Notifications
{
    public class HistoryTests
    {
        /// <summary>The game scene's pause screen, with its popup object.</summary>
        private static PauseScreen MakePauseScreen()
        {
            GameObject popup = new GameObject("PausePopUp");
            // The popup starts hidden and becomes a child of the pause screen, so the pause
            // screen's component only finds it through the PausePopUp field set by hand.
            popup.SetActive(false);
            PauseScreen pause = new GameObject("PauseScreen").AddComponent<PauseScreen>();
            popup.transform.parent = pause.transform;
            pause.PausePopUp = popup;
            return pause;
        }

        [Fact]
        public void BackPopsTheLastStepAndClosesItsPopup()
        {
            GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            TooltipPopupView tooltip = TooltipPopupTests.TapForTooltip(TooltipPopupTests.LockedBoost());
            PauseScreen pause = MakePauseScreen();
            EngineHost.PressKey(KeyCode.P);
            Assert.True(GameHost.RunUntil(() => pause.IsPaused, 1));
            Assert.True(pause.PausePopUp.activeSelf);
            // While paused, the game clock stops.
            Assert.Equal(0f, Time.timeScale);

            EngineHost.PressKey(KeyCode.Escape);
            // The condition is never true, so this call only runs frames for 0.3 seconds.
            GameHost.RunUntil(() => false, 0.3f);
            Assert.False(pause.IsPaused);
            Assert.False(pause.PausePopUp.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            // The tooltip opened before the pause stays open, because Escape pops only the last
            // step.
            Assert.True(tooltip.gameObject.activeSelf);
        }

        [Fact]
        public void BackWaitsWhilePoppingIsHeldOrTheStepIsStillOpeningAndWithNoStepsLeavesTheScene()
        {
            GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            Application.LoadLevel("shop");
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "shop"));
            PauseScreen pause = MakePauseScreen();
            // IsNavigating marks the step as still opening, so Escape must leave it in place.
            NavigatePopup step = new NavigatePopup(pause) { IsNavigating = true };
            History.Instance.PushHistory(step);

            EngineHost.PressKey(KeyCode.Escape);
            GameHost.RunUntil(() => false, 0.2f);
            Assert.True(pause.IsPaused);

            step.IsNavigating = false;
            // With OkToPopHistory false, Escape again leaves the step in place.
            History.Instance.OkToPopHistory = false;
            EngineHost.PressKey(KeyCode.Escape);
            GameHost.RunUntil(() => false, 0.2f);
            Assert.True(pause.IsPaused);

            History.Instance.OkToPopHistory = true;
            EngineHost.PressKey(KeyCode.Escape);
            GameHost.RunUntil(() => false, 0.2f);
            Assert.False(pause.IsPaused);
            // Popping the step unpauses the game but stays in the shop scene.
            Assert.Equal("shop", Application.loadedLevelName);

            EngineHost.PressKey(KeyCode.Escape);
            // With the stack empty, Escape loads the world scene.
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "world", 2));
        }
    }
}
