/*
 * Tests the tutorial system from parsing to play. TutorialParser scripts are read into action
 * lists, and the DialogueBox steps through a script on taps. Level scenes built by GameScene and
 * LevelTutorialScene run the level-one, flower-pop and hive tutorials with their masks. The last
 * test drives the world tutorial after a first win of level nine and checks that it shows only
 * once, setting the FlowerDustTutorial pref. Tap, GoTo, Actions and WonLevelNineForTheFirstTime
 * are shared helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.AdventureFramework.i18n;
using Tests.Game;
using Tests.Gameplay;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Tutorials
{
    /// <summary>Tutorial scripts, the dialogue box that steps through them, and the first-time triggers.</summary>
    public class TutorialTests
    {
        [Fact]
        public void ALevelTutorialStepsThroughItsScriptInTheDialogueBoxToItsEnd()
        {
            GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));

            // The level-one script is started on its own here, with no level being played.
            DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_level_one_first, .5f);
            DialogueBox box = DialogueBox.Instance();

            Assert.True(GameHost.RunUntil(() => box.NextButton.activeInHierarchy, 5));
            Assert.Equal(TextResource.GetString("tutorial.levelOneSwipe1"), box.Text.text);
            // While the box waits for Next, the game stays in TUTORIAL_RUNNING.
            Assert.Equal(GameState.TUTORIAL_RUNNING, GameStateContainer.currentState);

            // The first tap passes the script's first PRESS_NEXT and moves on to its DEVICE line.
            Tap();
            Assert.True(GameHost.RunUntil(() => box.Text.text == TextResource.GetString("tutorial.levelOneAim.device") && box.NextButton.activeInHierarchy, 5));
            Assert.True(box.DialogueCamera.gameObject.activeSelf);

            // The second PRESS_NEXT is the script's last action, so the box closes and play
            // resumes.
            Tap();
            Assert.True(GameHost.RunUntil(() => !box.DialogueCamera.gameObject.activeSelf, 5));
            Assert.Equal(GameState.RUNNING, GameStateContainer.currentState);
        }

        [Fact]
        public void AScriptParsesIntoItsActionsInOrderAndEveryTriggeredTutorialHasOne()
        {
            // Each action is compared as its type and data, in the order GetNext returns them.
            Assert.Equal(new[]
            {
                (TutorialActionType.SHOW_OBJECTIVE_HELP, "0"),
                (TutorialActionType.TEXT, "tutorial.levelOneSwipe1"),
                (TutorialActionType.PRESS_NEXT, "1"),
                (TutorialActionType.DEVICE, "tutorial.levelOneAim.device"),
                (TutorialActionType.PRESS_NEXT, "1"),
            }, Actions(new TutorialParser("First_time_level_one_first")));
            Assert.Equal(new[]
            {
                (TutorialActionType.AVATAR, "none"),
                (TutorialActionType.CHATBOX, "medium"),
                (TutorialActionType.RUNVISUAL, "highlight_flowerdust"),
                (TutorialActionType.TEXT, "tutorial.First_time_complete_level_eight.1"),
                (TutorialActionType.TAP, "1"),
                (TutorialActionType.ENDVISUAL, "highlight_flowerdust"),
            }, Actions(new TutorialParser("First_time_complete_level_eight")));

            // The dialogue box peeks at the first action, so a tutorial with no script would stall it.
            foreach (TutorialInvokeTypes type in Enum.GetValues(typeof(TutorialInvokeTypes)))
            {
                // Custom and DreamMachine_Win are left out of the check.
                if (type != TutorialInvokeTypes.Custom && type != TutorialInvokeTypes.DreamMachine_Win)
                {
                    // A parser that is not finished before its first GetNext has at least one
                    // action.
                    Assert.False(new TutorialParser(type.ToString()).IsFinished(), type + " has no script");
                }
            }
            // An unknown name gives a parser that is finished at once.
            Assert.True(new TutorialParser("No_such_tutorial").IsFinished());
        }

        [Fact]
        public void TheLevelOneTutorialOpensTheLevelHelpAndWhenItClosesTheAimTutorial()
        {
            LevelData level = GameScene.Play(1);
            // The help popup is built hidden and handed to the level, which opens it.
            LevelHelpPopup help = LevelTutorialScene.LevelHelp(level);
            AimTutorial aim = LevelTutorialScene.AimTutorial();
            DialogueBox box = DialogueBox.Instance();

            // While the help shows, neither the dialogue nor the aim hand has started.
            Assert.True(GameHost.RunUntil(() => help.IsShowing, 5));
            Assert.False(box.DialogueCamera.gameObject.activeSelf);
            Assert.False(aim.Hand.activeSelf);
            Tap();

            // Closing the help hides its objective frame and starts the aim tutorial together with
            // the dialogue.
            Assert.True(GameHost.RunUntil(() => aim.Hand.activeSelf, 3));
            Assert.False(help.ObjectivePopup.activeSelf);
            Assert.True(box.DialogueCamera.gameObject.activeSelf);
            // The aim tutorial shows the cannon through a mask while the hand aims it.
            Assert.Equal(LayerMask.NameToLayer("MaskLayer"), level.mainCannon.gameObject.layer);
            Assert.True(GameHost.RunUntil(() => box.Text.text == TextResource.GetString("tutorial.levelOneSwipe1") && box.NextButton.activeInHierarchy, 6));
            Tap();
            // After Next, the HandPress object is shown.
            Assert.True(GameHost.RunUntil(() => aim.HandPress.activeSelf, 3));

            // The hit that wins the level stops the tutorial: hands and animation hidden, mask released.
            Assert.True(GameHost.RunUntil(() => box.NextButton.activeInHierarchy, 6));
            Tap();
            Ball ball = GameScene.Shoot();
            // Hitting every peg with one ball wins the level, which moves the state to
            // WIN_BONUS_MODE.
            foreach (PegBase peg in GameScene.Pegs())
            {
                GameScene.Hit(ball, peg.gameObject);
            }
            Assert.Equal(GameState.WIN_BONUS_MODE, GameStateContainer.currentState);
            Assert.True(GameHost.RunUntil(() => !aim.Hand.activeSelf && !aim.HandPress.activeSelf && !aim.tutorialAnimation.activeSelf && Object.FindObjectOfType<MaskingHelper>() == null, 3));
        }

        [Fact]
        public void TheFlowerPopIntroductionMasksTheCannonUntilNextThenAFlowerPopMasksTheNutThenTheBonusTutorialFollows()
        {
            LevelData level = GameScene.Play(3);
            // The level's scene: its mask aid, showing the cannon frozen on the flowers, the listener
            // that opens the second flower-pop tutorial on the first flower hit, and the bonus tutorial.
            LevelTutorialScene.CannonMask();
            new GameObject("PegHitListener").AddComponent<PegHitListener>().tutorial = TutorialInvokeTypes.Second_time_flower_pop_introduktion;
            FlowerPopBonusTutorial bonus = LevelTutorialScene.FlowerPopBonus();
            DialogueBox box = DialogueBox.Instance();
            GameObject cannon = level.mainCannon.gameObject;

            Assert.True(GameHost.RunUntil(() => box.NextButton.activeInHierarchy, 6));
            Assert.Equal(LayerMask.NameToLayer("MaskLayer"), cannon.layer);
            Assert.False(box.BGAlphaLayer.activeSelf);
            // A tutorial that starts with its mask gets no dark backdrop.
            Assert.Equal(Color.clear, box.BGAlphaLayer.renderer.material.color);
            Tap();
            // The tap ends the mask step: the helper goes, the cannon returns to the Default layer
            // and the backdrop comes back on.
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<MaskingHelper>() == null, 5));
            Assert.Equal(LayerMask.NameToLayer("Default"), cannon.layer);
            Assert.True(box.BGAlphaLayer.activeSelf);
            Assert.True(GameHost.RunUntil(() => !box.DialogueCamera.gameObject.activeSelf, 3));

            // The level's own flowers carry the nut; carried into a flower it pops it, and the tutorial masks that nut.
            GameObject nut = level.comboPeg[0];
            Assert.NotNull(nut);
            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, nut);
            // The nut is hit first, then a plain non-combo flower, so the ball carries the nut
            // into it.
            GameScene.Hit(ball, Object.FindObjectsOfType<NormalPeg>().First(p => p.pegType == PegType.NORMAL && !p.IsCombo()).gameObject);

            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<MaskingHelper>() != null, 3));
            MaskingHelper mask = Object.FindObjectOfType<MaskingHelper>();
            // The masked object is the nut's AcornPeg, two levels under the nut object, and it
            // sits on the mask layer.
            GameObject masked = mask.MaskedObjects[0];
            Assert.Equal("AcornPeg", masked.name);
            Assert.Same(nut, masked.transform.parent.parent.gameObject);
            Assert.Equal(LayerMask.NameToLayer("MaskLayer"), masked.layer);
            // The first mask faded out its own copy of the grey material: this one fades in to the material's alpha.
            float alpha = ((Material)Resources.Load("MaskGreyMaterial")).color.a;
            // A positive alpha keeps the fade-in check from passing on a zero value.
            Assert.True(alpha > 0);
            Assert.True(GameHost.RunUntil(() => mask.GetComponentInChildren<Maskable>().renderer.material.color.a == alpha, 2));

            Assert.True(GameHost.RunUntil(() => box.NextButton.activeInHierarchy, 6));
            Tap();
            // Next releases the nut's mask; then the third flower-pop text appears with the bonus
            // tutorial shown.
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<MaskingHelper>() == null, 3));
            Assert.Equal(LayerMask.NameToLayer("Default"), masked.layer);
            Assert.True(GameHost.RunUntil(() => box.Text.text == TextResource.GetString("tutorial.Third_time_flower_pop_introduktion.1"), 3));
            Assert.True(bonus.Tutorial.activeSelf);
        }

        [Fact]
        public void TheHiveTutorialFiresAtTheHiveThenMasksTheBeesItSendsOut()
        {
            LevelData level = GameScene.Play(12);
            // The level's scene: its mask aid, the shot the tutorial fires and the bee mask.
            LevelTutorialScene.CannonMask();
            new GameObject("AutoShoot").AddComponent<TutorialAutoShoot>().name = "autoshoot";
            new GameObject("MaskBees").AddComponent<MaskBees>();
            DialogueBox box = DialogueBox.Instance();

            // The wait also covers the nut, since the shot below must hit it.
            Assert.True(GameHost.RunUntil(() => box.NextButton.activeInHierarchy && level.comboPeg[0] != null, 6));
            Tap();
            // Tapping Next lets the tutorial fire its own ball.
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<Ball>() != null, 3));
            // The fired ball starts on the next frame and carries the nut into the hive.
            EngineHost.RunFrame();
            Ball ball = Object.FindObjectOfType<Ball>();
            GameScene.Hit(ball, level.comboPeg[0]);
            // Carried into the hive, the nut makes the hive send out bees, and the tutorial moves
            // to its second text.
            GameScene.Hit(ball, Object.FindObjectOfType<HivePeg>().gameObject);

            // Line breaks in the shown text become spaces before it is compared with the resource
            // string.
            Assert.True(GameHost.RunUntil(() => box.Text.text.Replace("\n", " ") == TextResource.GetString("tutorial.First_time_hive_peg_introduction.2"), 5));
            AngryBeePeg[] bees = Object.FindObjectsOfType<AngryBeePeg>();
            Assert.NotEmpty(bees);
            Assert.All(bees, bee => Assert.Equal(LayerMask.NameToLayer("MaskLayer"), bee.GetComponentInChildren<Renderer>().gameObject.layer));
        }

        [Fact]
        public void AfterTheFirstWinOfLevelNineTheWorldShowsItsTutorialOnceThenGoesToTheLockerRoom()
        {
            GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            GoTo("world");
            MainMenu world = WorldTutorialScene.Make(TutorialInvokeTypes.First_time_complete_level_eight);
            TutorialManager manager = TutorialManager.Instance;
            WonLevelNineForTheFirstTime();

            TutorialPopupManager.ShowTutorialOnWorld(world);

            // The pref is set to 1 as soon as the tutorial is shown.
            Assert.Equal(1, UserPrefs.GetInt("FlowerDustTutorial", 0));
            string text = TextResource.GetString("tutorial.First_time_complete_level_eight.1");
            Assert.True(GameHost.RunUntil(() => manager.bubbleText.text.text == text, 5));
            // The predicate never holds, so this runs the full 0.3 seconds before the tap.
            GameHost.RunUntil(() => false, 0.3f);
            Tap();
            // The tap on the bubble takes the player to the locker room.
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "locker_room", 5));

            GoTo("world");
            // The world is built again and the same first win is set up, to show the tutorial does
            // not repeat.
            world = WorldTutorialScene.Make(TutorialInvokeTypes.First_time_complete_level_eight);
            WonLevelNineForTheFirstTime();

            TutorialPopupManager.ShowTutorialOnWorld(world);

            GameHost.RunUntil(() => false, 0.7f);
            // This time the bubble stays at zero scale and the pref is unchanged, so the tutorial
            // showed only once.
            Assert.Equal(Vector3.zero, manager.tutorialBubble.transform.localScale);
            Assert.Equal(1, UserPrefs.GetInt("FlowerDustTutorial", 0));
            // The player closes the popup of the booster that level nine unlocked.
            world.boosterPopup.Close();
        }

        /// <summary>What the level sets when it is won for the first time.</summary>
        private static void WonLevelNineForTheFirstTime()
        {
            // Level nine, completed, and completed for the first time: the state the world
            // tutorial is checked against.
            TutorialPopupManager.LastPlayedLevel = 9;
            TutorialPopupManager.CompletedLastLevel = true;
            TutorialPopupManager.CompletedLastLevelFirstWin = true;
        }

        private static void GoTo(string scene)
        {
            Application.LoadLevel(scene);
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == scene, 2));
        }

        /// <summary>A tap on the screen: pressed for a frame, then released.</summary>
        private static void Tap()
        {
            // Pressed for one frame and released on the next, at one fixed point on the screen.
            EngineHost.SetPointer(new Vector3(640, 360, 0), true);
            EngineHost.RunFrame();
            EngineHost.SetPointer(new Vector3(640, 360, 0), false);
            EngineHost.RunFrame();
        }

        private static List<(TutorialActionType, string)> Actions(TutorialParser parser)
        {
            List<(TutorialActionType, string)> actions = new List<(TutorialActionType, string)>();
            // Reads actions until the parser reports it is finished; a script with no actions
            // gives an empty list.
            while (!parser.IsFinished())
            {
                TutorialAction action = parser.GetNext();
                actions.Add((action.Type, action.Data));
            }
            return actions;
        }
    }
}
