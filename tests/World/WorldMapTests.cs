/*
 * Checks the world map built from level results stored through LevelService.UpdateLevel: which
 * world it opens on, and how level buttons show the next level and locked levels. It also covers
 * how world stars add up and unlock the bonus level, that swipes turn worlds only in the menu
 * state, what the level popup shows before a level starts, and that a new goal's popup opens just
 * once. Each test signs in, stores results, then loads the map with WorldScene.Load; the test that
 * changes GameStateContainer.currentState sets it back in a finally.
 */
using System.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class WorldMapTests
    {
        [Fact]
        public void TheMapOpensOnTheWorldOfTheNextLevelWithLaterLevelsLocked()
        {
            GameHost.SignIn();
            // Three stars on levels 1 to 10, all of which are in world 1.
            for (int level = 1; level <= 10; level++)
            {
                LevelService.UpdateLevel(level, 3, 2000);
            }
            // Level 10 was the one last started from the map.
            UserPrefs.SetInt("LastPlayedLevel", 10);

            WorldScene.Load();

            // The stored current level counts as the next one to play: 10 is world 1's last level, so the next is in world 2.
            Assert.Equal(2, WorldContainer.GetWorldByLevelNumber(10));
            // The CORRECT variant gives the world the level sits in: levels 10 and 9 are both in
            // world 1.
            Assert.Equal(1, WorldContainer.GetCORRECTWorldByLevelNumber(10));
            Assert.Equal(1, WorldContainer.GetWorldByLevelNumber(9));
            // Edge values the mapping is held to: MAX_LEVEL gives world 22, one level past it
            // gives 23, and -3 gives 3.
            Assert.Equal(22, WorldContainer.GetWorldByLevelNumber(WorldContainer.MAX_LEVEL));
            Assert.Equal(23, WorldContainer.GetWorldByLevelNumber(WorldContainer.MAX_LEVEL + 1));
            Assert.Equal(3, WorldContainer.GetWorldByLevelNumber(-3));
            Assert.Equal(2, MainMenu.worlds.CurrentWorld.LevelIndex);
            // IsNotAtEnd holds two flags: first, whether a world lies before the current one;
            // second, whether one lies after it. World 2 has both.
            Assert.Equal(new[] { true, true }, MainMenu.worlds.IsNotAtEnd());

            Assert.Equal(11, WorldAction.NextLevelButton().LevelIndex);
            LevelButton next = WorldScene.Button(11);
            Assert.True(next.currentLevelGlow.activeSelf);
            Assert.True(next.ClearAll.activeSelf);
            Assert.False(next.notUnlocked.activeSelf);
            // The "(Clone)" suffix is dropped so that only the material's base name is compared.
            Assert.Equal("CurrentLevelMat", next.ClearAll.renderer.material.name.Replace("(Clone)", ""));
            // Range(12, 9) covers levels 12 to 20, which must all show as locked and without glow.
            foreach (int level in Enumerable.Range(12, 9))
            {
                LevelButton later = WorldScene.Button(level);
                Assert.True(later.notUnlocked.activeSelf, "level " + level + " should be locked");
                Assert.False(later.currentLevelGlow.activeSelf);
            }
        }

        [Fact]
        public void StarsPerWorldComeFromTheLevelResultsAndTheLastStarUnlocksTheBonusLevel()
        {
            GameHost.SignIn();
            // Level 10 first gets two stars, so at load world 1 counts 9 × 3 + 2 = 29 of 10 × 3 =
            // 30; level 11's star belongs to world 2.
            LevelService.UpdateLevel(10, 2, 1500);
            for (int level = 1; level <= 9; level++)
            {
                LevelService.UpdateLevel(level, 3, 2000);
            }
            // A star in world 2 does not count in world 1.
            LevelService.UpdateLevel(11, 1, 900);
            // Level 10 played again for its third star, just before going back to the map.
            LevelService.UpdateLevel(10, 3, 2600);

            WorldScene.Load();

            Assert.Equal(1, MainMenu.worlds.CurrentWorld.LevelIndex);
            global::World world = MainMenu.worlds.CurrentWorld;
            StarCounter counter = world.GetComponentInChildren<StarCounter>();
            GameObject bonusUnlocked = world.transform.Find("HiRes/BonusLevel/BonusLevelButton(Clone)/Unlocked").gameObject;
            // Right after load the counter shows 29 and the bonus level stays locked; the replayed
            // third star on level 10 only shows once the map has run for a while.
            Assert.Equal("29/30", counter.textMesh.text);
            Assert.False(world.HasUnlockedBonusLevel());
            Assert.False(bonusUnlocked.activeSelf);

            Assert.True(GameHost.RunUntil(() => world.HasUnlockedBonusLevel(), 6), "the bonus level stayed locked");
            Assert.Equal("30/30", counter.textMesh.text);
            Assert.True(WorldScene.Button(10).stars[2].activeSelf);
            Assert.True(bonusUnlocked.activeSelf);
        }

        [Fact]
        public void ASwipeTurnsTheMapToTheNextWorldOnlyInTheMenuState()
        {
            GameHost.SignIn();
            WorldScene.Load();
            Assert.Equal(1, MainMenu.worlds.CurrentWorld.LevelIndex);

            try
            {
                // In the running state the swipe must leave the map on world 1.
                GameStateContainer.currentState = GameState.RUNNING;
                Swipe(-200);
                Assert.Equal(1, MainMenu.worlds.CurrentWorld.LevelIndex);

                GameStateContainer.currentState = GameState.IN_MENU;
                // Back from the first world: there is none before it.
                Swipe(200);
                // The condition never holds, so this lets the map run for a fixed while before
                // checking that it has not turned.
                GameHost.RunUntil(() => false, 0.7f);
                Assert.Equal(1, MainMenu.worlds.CurrentWorld.LevelIndex);
                Assert.Equal(new[] { false, true }, MainMenu.worlds.IsNotAtEnd());

                // A drag to the left turns forward to world 2.
                Swipe(-200);
                Assert.True(GameHost.RunUntil(() => MainMenu.worlds.Idle && MainMenu.worlds.CurrentWorld.LevelIndex == 2, 3), "the map did not turn");
                Assert.Equal(new[] { true, true }, MainMenu.worlds.IsNotAtEnd());
                global::World[] loaded = Object.FindObjectsOfType<global::World>();
                // After the turn, worlds 1 to 3 are loaded, but only the current one shows its
                // HiRes content, and level 1's button is no longer found.
                Assert.Equal(new[] { 1, 2, 3 }, loaded.Select(w => w.LevelIndex).OrderBy(i => i).ToArray());
                Assert.True(MainMenu.worlds.CurrentWorld.HiRes.activeSelf);
                Assert.All(loaded.Where(w => w.LevelIndex != 2), w => Assert.False(w.HiRes.activeSelf));
                Assert.Equal(11, WorldScene.Button(11).LevelIndex);
                Assert.Null(WorldScene.Button(1));
            }
            finally
            {
                // currentState is static, so it is put back to RUNNING whatever the outcome.
                GameStateContainer.currentState = GameState.RUNNING;
            }
        }

        [Fact]
        public void ALevelButtonOpensThePopupWithTheGoalTargetAndBoostsAndPlayStartsTheLevel()
        {
            GameHost.SignIn();
            for (int level = 1; level <= 6; level++)
            {
                // Level 5 gets one star and the others get three, so level 5's popup still shows a
                // next target.
                LevelService.UpdateLevel(level, level == 5 ? 1 : 3, 1000);
            }
            MainMenu menu = WorldScene.Load();
            LevelPopup popup = menu.popup;

            WorldScene.Button(5).gameObject.SendMessage("OnClick");

            Assert.True(GameHost.RunUntil(() => popup.gameObject.activeSelf, 2), "the level popup did not open");
            Assert.True(GameHost.RunUntil(() => !menu.mainGUI.activeSelf, 1), "the map kept its buttons under the popup");
            Assert.Equal("level 5", popup.LevelName.text);
            Assert.True(popup.Score.activeSelf);
            Assert.False(popup.Flower.activeSelf);
            Assert.False(popup.GoalTextTwoLine.activeSelf);
            Assert.Equal("Reach 900 points", popup.GoalTextOneLine.GetComponentInChildren<TextMesh>().text);
            // One star won so far: the target shown is the second star's score.
            Assert.True(popup.Stars[0].gameObject.activeSelf);
            Assert.False(popup.Stars[1].gameObject.activeSelf);
            Assert.False(popup.TargetScore[0].activeSelf);
            Assert.Equal("1400", popup.TargetScore[1].GetComponentInChildren<TextMesh>().text);
            BoostCheckbox[] boosts = popup.GetComponentsInChildren<BoostCheckbox>().OrderBy(b => b.transform.position.x).ToArray();
            // Boost slots are sorted left to right by x: the first holds EXTENDED_GUIDE, and the
            // second is empty and shown locked.
            Assert.Equal(new[] { GameBoost.EXTENDED_GUIDE, GameBoost.NONE, GameBoost.NONE }, boosts.Select(b => b.BoostType).ToArray());
            Assert.True(boosts[1].transform.Find("BoosterBG_Locked").gameObject.activeSelf);

            popup.StartLevel();

            // Starting the level stores level 5 and world 1 as last played, loads the game scene
            // and stops the world music loop.
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene", 3), "the level did not start");
            Assert.Equal(5, LevelData.levelIndexToLoad);
            Assert.Equal(5, UserPrefs.GetInt("LastPlayedLevel"));
            Assert.Equal(1, UserPrefs.GetInt("LastPlayedWorld"));
            Assert.False(MusicManager.Instance.worldMusicLoop.isPlaying);
        }

        [Fact]
        public void TheFirstLevelOfANewGoalOpensTheGameModePopupOnce()
        {
            GameHost.SignIn();
            for (int level = 1; level <= 6; level++)
            {
                LevelService.UpdateLevel(level, 3, 1000);
            }
            MainMenu menu = WorldScene.Load();
            GameModeUnlockedPopup modePopup = menu.gameModePopup;

            // Level 5 is the first Reach Score level.
            WorldScene.Button(5).gameObject.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => modePopup.gameObject.activeSelf, 2), "the game-mode popup did not open");
            Assert.True(menu.popup.gameObject.activeSelf);
            Assert.Equal("New goal: Reach Score", modePopup.info.text);
            Assert.Equal("Score enough points", modePopup.description1.text);
            Assert.Equal("before you run out of nuts.", modePopup.description2.text);
            // While the game-mode popup is open, the map is paused with timeScale 0; closing the
            // popup restores it to 1.
            Assert.True(GameHost.RunUntil(() => Time.timeScale == 0, 1), "the map did not pause under the popup");

            modePopup.transform.Find("CloseButton").gameObject.SendMessage("OnClick");
            Assert.False(modePopup.gameObject.activeSelf);
            Assert.Equal(1, Time.timeScale);

            // Level 5 again, then level 6, whose Blue Pegs goal level 3 had first.
            foreach (int level in new[] { 5, 6 })
            {
                // The level popup is closed before each click, so the check that it opens again
                // means something.
                menu.popup.ClosePopup();
                Assert.False(menu.popup.gameObject.activeSelf);
                WorldScene.Button(level).gameObject.SendMessage("OnClick");
                Assert.True(GameHost.RunUntil(() => menu.popup.gameObject.activeSelf, 2), "level " + level + " did not open");
                Assert.Equal("level " + level, menu.popup.LevelName.text);
                // Neither the second visit to level 5 nor the click on level 6 may open the
                // game-mode popup again.
                Assert.False(modePopup.gameObject.activeSelf, "level " + level + " opened the game-mode popup");
            }
        }

        /// <summary>A press, a horizontal drag of that many pixels, and a release, a frame each.</summary>
        private static void Swipe(float pixels)
        {
            // Press, move and release each get their own frame, so the drag is seen as one pointer
            // moving while held down.
            Vector3 start = new Vector3(400, 300, 0);
            EngineHost.SetPointer(start, true);
            EngineHost.RunFrame();
            EngineHost.SetPointer(start + new Vector3(pixels, 0, 0), true);
            EngineHost.RunFrame();
            EngineHost.SetPointer(start + new Vector3(pixels, 0, 0), false);
            EngineHost.RunFrame();
        }
    }
}
