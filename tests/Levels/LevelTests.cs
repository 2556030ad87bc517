/*
 * Checks level loading and per-level result bookkeeping. One test plays level one and checks the
 * pegs placed in the scene and the goal, balls, score and flower counts read into LevelData.
 * Another records results through LevelService, and the last uploads a score and reads it back as
 * the level's server highscores. Uploads run asynchronously, so each test waits with
 * GameHost.RunUntil until IsUploadingLevelScore clears before the next step that depends on the
 * stored result.
 */
using System.Linq;
using Tests.Game;
using Tests.Gameplay;
using UnityEngine;
using Xunit;

namespace Tests.Levels
{
    public class LevelTests
    {
        [Fact]
        public void LoadsLevelOneFromItsFileIntoTheMap()
        {
            LevelData data = GameScene.Play(1);

            PegBase[] pegs = Object.FindObjectsOfType<PegBase>();
            Assert.Equal(5, pegs.Length);
            Assert.All(pegs, p => Assert.Equal("BluePeg(Clone)", p.name));
            Assert.All(pegs, p => Assert.IsType<NormalPeg>(p));
            // Five pegs 6 units apart, centred on x = 0; sorting makes the check independent of
            // the order FindObjectsOfType returns them in.
            Assert.Equal(new[] { -12f, -6f, 0f, 6f, 12f }, pegs.Select(p => p.transform.position.x).OrderBy(x => x));
            Assert.All(pegs, p => Assert.Equal(new Vector3(p.transform.position.x, 8, LevelSerializer.LevelLoader.zPosition), p.transform.position));
            Assert.Equal(LevelGoals.ClearAllPegs, data.mapSettings.Goal);
            Assert.Equal(10, data.NumBalls);
            Assert.Equal(800, data.targetScore);
            Assert.Equal(5, data.numRequiredFlowers);
        }

        [Fact]
        public void KeepsTheBestResultPerLevelAndOnlyAResultWithStarsAdvancesTheLevel()
        {
            GameHost.SignIn();

            LevelService.UpdateLevel(4, 2, 1500);
            Assert.True(LevelService.NewStarsAcquired);
            // Waiting here lets the next update compare against the stored 2-star, 1500 result.
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore));
            LevelService.UpdateLevel(4, 1, 900);
            // 1 star does not beat the stored 2, so no new stars and OldStars still reports 2.
            Assert.False(LevelService.NewStarsAcquired);
            Assert.Equal(2, LevelService.OldStars);
            LevelService.UpdateLevel(5, 0, 0);
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore));
            Assert.Equal(2, LevelService.NumberOfStars(4));
            Assert.Equal(1500, LevelService.Highscore(4));
            Assert.Equal(0, LevelService.NumberOfStars(5));
            // Level 5 ended with 0 stars, so the current level stays at 4.
            Assert.Equal(4, LevelService.CurrentLevel());
        }

        [Fact]
        public void HighscoresOfALevelComeBackFromTheServer()
        {
            GameHost.SignIn();
            LevelService.UpdateLevel(3, 3, 2600);
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore));

            FacebookWrapper.LoadFriendsLevelStats(3);
            FacebookWrapper.LoadFriendsLevelStats(6);
            Assert.True(GameHost.RunUntil(() => LevelService.GetHighscoresByLevel(3) != null));

            UserLevelScore own = Assert.Single(LevelService.GetHighscoresByLevel(3).Scores);
            Assert.Equal(2600, own.Score);
            Assert.Equal(3, own.Stars);
            Assert.Null(LevelService.GetHighscoresByLevel(6));

            // A row reused for another score shows only that score's stars.
            HighscoreListPosition row = Object.Instantiate(GameScene.Highscores(null).highscoreBoxPrefab).GetComponent<HighscoreListPosition>();
            row.Setup(1, own);
            row.Setup(2, new UserLevelScore { Username = "Friend", Score = 900, Stars = 1 });
            // Setup with 1 star leaves only the first of three stars on, clearing the 3 stars set
            // before.
            Assert.Equal(new[] { true, false, false }, row.Stars.Select(s => s.IsOn));
        }
    }
}
