/*
 * Plays whole levels through GameScene and GameHost and checks the score, the objective progress
 * text, the game state and the popups that follow. Each test loads a level by number, shoots a
 * ball and feeds it hits or collisions directly, then runs frames with GameHost.RunUntil until the
 * effect shows or the wait runs out. Static state such as LevelData, LevelService, BoostManager
 * and GameStateContainer is read after each step, so the order of hits decides every score the
 * tests check.
 */
using System.Linq;
using Assets.Cysavan.Flowerpop.GameModes;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class GameplayTests
    {
        /// <summary>
        /// Finds a popup by name among the children of the root object named GUI, even when it is
        /// inactive, which GameObject.Find alone would not find.
        /// </summary>
        private static GameObject Popup(string name)
        {
            return GameObject.Find("GUI").transform.Find(name).gameObject;
        }

        [Fact]
        public void ShootingEveryPegClearsThemScoresAndWinsWithTheStarsTheScoreReached()
        {
            LevelData data = GameScene.Play(11);
            GUIController hud = GUIController.CurrentGUI;
            PegBase[] pegs = GameScene.Pegs();
            Assert.Equal(12, pegs.Length);

            Ball ball = GameScene.Shoot();
            Assert.Equal(11, data.NumBalls);
            for (int i = 0; i < 7; i++)
            {
                // All seven hits land on the same shot, so the per-shot bonus keeps growing.
                GameScene.Hit(ball, pegs[i].gameObject);
            }
            // The condition is never true, so this simply runs frames for 0.3 seconds to let the
            // HUD stars catch up with the score.
            GameHost.RunUntil(() => false, 0.3f);
            // 100 a peg, and 20 more for each peg hit so far on this shot.
            Assert.Equal(700 + 20 * 28, data.currentScore);
            // With 1260, that is 700 plus 20 × (1 + … + 7), only the first star shows.
            Assert.True(hud.OneStar.activeSelf);
            Assert.False(hud.TwoStars.activeSelf);
            Assert.Equal("7/12", GameScene.Progress(data));
            for (int i = 7; i < 12; i++)
            {
                GameScene.Hit(ball, pegs[i].gameObject);
            }
            // The same rule over twelve pegs gives 12 × 100 plus 20 × (1 + 2 + … + 12), so 1200 +
            // 1560 = 2760, the highscore saved below.
            Assert.Equal(1200 + 20 * 78, data.currentScore);
            Assert.Empty(LevelData.RemainingPegs());
            // Clearing the last peg switches the game to its win bonus mode before the ball is
            // dropped.
            Assert.Equal(GameState.WIN_BONUS_MODE, GameStateContainer.currentState);
            GameScene.Drop(ball);

            // The level-complete popup must be open and the score upload finished before the
            // server's dust total is checked.
            Assert.True(GameHost.RunUntil(() => Popup("Level Completed").activeSelf && !LevelService.IsUploadingLevelScore, 8));
            // The level's flower dust joins the player's total on the server.
            int dust = FlowerDustManager.Instance.CurrentDust;
            Assert.True(dust > 0);
            // The test expects a new player's server account to hold 1000 dust, so the total must
            // become 1000 plus the level's dust within three seconds of polling.
            Assert.True(GameHost.RunUntil(() => (int)GameHost.ServerReply("User/GetUserInfo/")["FlowerDust"] == 1000 + dust, 3));
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<PegBase>().Length == 0, 3));
            Assert.Equal(0, data.ShotsLeftAtEnd);
            Assert.Equal(1200 + 20 * 78, data.currentScore);
            Assert.Equal(3, LevelService.NumberOfStars(11));
            Assert.Equal(2760, LevelService.Highscore(11));
        }

        [Fact]
        public void RunningOutOfBallsBelowTheTargetLosesTheLevel()
        {
            LevelData data = GameScene.Play(14);
            // Time runs eight times as fast so that each shot's flight and turn end fit in the
            // waits.
            Time.timeScale = 8;
            int balls = data.NumBalls;

            for (int shot = 0; shot < balls; shot++)
            {
                Ball ball = GameScene.Shoot();
                GameScene.Hit(ball, GameScene.Flower().gameObject);
                GameScene.Fly(0.6f);
                GameScene.Drop(ball);
                // The turn ends once the ball is gone: the hits of the shot are counted again from 0.
                Assert.True(GameHost.RunUntil(() => data.addedPegCountBonus == 0, 3));
            }

            Assert.True(GameHost.RunUntil(() => GameStateContainer.currentState == GameState.LOSE, 5));
            // Each shot scores the same 120 because its single hit is always the shot's first. For
            // example, ten balls give 1200.
            Assert.Equal(balls * 120, data.currentScore);
            Assert.True(data.currentScore < data.targetScore);
            OutOfMovesPopup outOfMoves = Popup("Out of moves").GetComponent<OutOfMovesPopup>();
            Assert.True(outOfMoves.gameObject.activeSelf);
            // The popup offers extra moves at their price.
            Assert.Equal(ProductFactory.GetShopItem(ProductID.ExtraMoves0).Cost.ToString(), outOfMoves.CoinText.text);
            // Losing on balls leaves the objective unmet as well.
            Assert.False(data.mapSettings.Objective.IsObjectiveReached);
        }

        [Fact]
        public void BluePegsLevelIsWonWhenTheyAreClearAndTheScoreReachedThenShotsLeftAndPegsTurnToBonus()
        {
            LevelData data = GameScene.Play(10);
            // Level 10 has six blue pegs, each marked isRequired.
            Assert.Equal("0/6", GameScene.Progress(data));

            Ball ball = GameScene.Shoot();
            foreach (PegBase blue in GameScene.Pegs().Where(p => p.isRequired))
            {
                GameScene.Hit(ball, blue.gameObject);
            }
            Assert.Equal("6/6", GameScene.Progress(data));
            Assert.True(data.mapSettings.Objective.IsObjectiveReached);
            // Blue pegs cleared, yet 1200 + 420 is short of the target of 1700: not won yet.
            Assert.Equal(1620, data.currentScore);
            // Objective one here is the score target and objective two the blue pegs, so the first
            // is still incomplete and the second complete.
            ObjectiveProgress progress = data.mapSettings.Objective.ObjectiveProgress(data.mapSettings);
            Assert.Equal(ObjectiveProgress.Status.Incomplete, progress.ObjectiveOneStatus);
            Assert.Equal(ObjectiveProgress.Status.Complete, progress.ObjectiveTwoStatus);
            Assert.NotEqual(GameState.WIN_BONUS_MODE, GameStateContainer.currentState);

            // One more hit, on the flower, lifts the score past 1700 and starts the win bonus mode
            // at once.
            GameScene.Hit(ball, GameScene.Flower().gameObject);
            Assert.Equal(GameState.WIN_BONUS_MODE, GameStateContainer.currentState);
            // Score, balls and remaining pegs are taken before the drop so the bonus can be
            // measured against them.
            int score = data.currentScore;
            int ballsLeft = data.NumBalls;
            int pegsLeft = LevelData.RemainingPegs().Length;
            GameScene.Drop(ball);

            // The player holds the screen to speed the bonus up.
            EngineHost.SetPointer(new Vector3(100, 100, 0), true);
            int acorns = 0;
            Assert.True(GameHost.RunUntil(() =>
            {
                // Acorns may leave before the popup shows, so the largest count seen in any frame
                // is kept, and the test expects one acorn for each peg left on the board.
                acorns = Mathf.Max(acorns, Object.FindObjectsOfType<GoldenAcorn>().Length);
                return Popup("Level Completed").activeSelf;
            }, 10));
            Assert.Equal(9, ballsLeft);
            Assert.Equal(ballsLeft, data.ShotsLeftAtEnd);
            Assert.Equal(0, data.NumBalls);
            // The bonus uses up every ball left at 100 each, so with 9 left it adds 900.
            Assert.Equal(score + 100 * ballsLeft, data.currentScore);
            Assert.Equal(pegsLeft, acorns);
        }

        [Fact]
        public void CollectAndCrushObjectivesCountTheirProgress()
        {
            // Golden nuts are collected when they fall out at the bottom.
            LevelData data = GameScene.Play(13);
            Assert.Equal("0/2", GameScene.Progress(data));
            foreach (GoldenNutPeg nut in Object.FindObjectsOfType<GoldenNutPeg>())
            {
                GameScene.Collide(nut.gameObject, GameObject.FindGameObjectWithTag("Finish"));
            }
            // Both nuts together must bring the score to exactly 2000.
            Assert.True(GameHost.RunUntil(() => data.currentScore == 2000, 2));
            Assert.Equal("2/2", GameScene.Progress(data));
            Assert.True(data.mapSettings.Objective.IsObjectiveReached);
            // Meeting the collect goal alone does not win, so the game stays out of win bonus
            // mode.
            Assert.NotEqual(GameState.WIN_BONUS_MODE, GameStateContainer.currentState);

            // Stars are crushed by a hit and counted; the level goes on while balls are left.
            data = GameScene.Play(-1);
            Assert.Equal("0/4", GameScene.Progress(data));
            Ball ball = GameScene.Shoot();
            // Combo stars are left out, so each of the four hits counts toward the plain crush
            // goal.
            foreach (StarPeg star in Object.FindObjectsOfType<StarPeg>().Where(s => !s.IsCombo()).Take(4))
            {
                GameScene.Hit(ball, star.gameObject);
            }
            Assert.Equal("4/4", GameScene.Progress(data));
            Assert.True(data.mapSettings.Objective.IsObjectiveReached);
            Assert.NotEqual(GameState.WIN_BONUS_MODE, GameStateContainer.currentState);
        }

        [Fact]
        public void AComboCarriedToAHiveSendsOutBeesWorthTheHivesBeeScore()
        {
            LevelData data = GameScene.Play(12);
            // The combo peg is picked during the first frames of the turn, so the test waits for
            // it before shooting.
            Assert.True(GameHost.RunUntil(() => data.comboPeg[0] != null, 3));
            HivePeg hive = Object.FindObjectOfType<HivePeg>();

            Ball ball = GameScene.Shoot();
            // The ball carries the combo to the hive, which then releases exactly
            // AngryBeeSpawnNumber bees.
            GameScene.Hit(ball, data.comboPeg[0]);
            GameScene.Hit(ball, hive.gameObject);
            AngryBeePeg[] bees = Object.FindObjectsOfType<AngryBeePeg>();
            Assert.Equal(hive.AngryBeeSpawnNumber, bees.Length);
            // One frame passes before the baseline score is taken, so the difference below
            // measures only the hit on the bee.
            EngineHost.RunFrame();
            int score = data.currentScore;
            GameScene.Hit(ball, bees[0].gameObject);

            Assert.Equal(score + hive.AngryBeeScore, data.currentScore);
        }

        [Fact]
        public void ABallLeftInAFansStreamMakesTheFanRestartEvenAfterSlippingOutAndBackIn()
        {
            GameScene.Play(15);
            FanPeg fan = Object.FindObjectOfType<FanPeg>();
            GameObject stream = fan.AirStream;
            Ball ball = GameScene.Shoot();
            // Time runs four times as fast so that the fan's six seconds can pass within the
            // three-second limit below.
            Time.timeScale = 4;

            // The test sends stay, exit and stay again, and expects the fan to keep counting from
            // the ball's first arrival rather than starting over when it comes back in.
            stream.SendMessage("OnTriggerStay", ball.collider);
            stream.SendMessage("OnTriggerExit", ball.collider);
            stream.SendMessage("OnTriggerStay", ball.collider);

            // Six seconds after it came in, the fan stops (and starts again) to blow it off.
            Assert.True(GameHost.RunUntil(() => !stream.activeSelf, 3));
        }

        [Fact]
        public void DynamiteLoadedFromTheBoostButtonIsFiredAndItsBlastClearsThePegsWithinItsRadiusOnly()
        {
            LevelData data = GameScene.Play(11);
            // The dynamite is added and counted before the bar exists, so the bar reads a count of
            // 1.
            BoostManager.AddBoostOnLine(1, GameBoost.INGAME_DYNAMITE);
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.INGAME_DYNAMITE) == 1, 2));
            // The level's three in-game boost buttons, each with its icon and count.
            GameObject bar = new GameObject("IngameBoosts");
            // The object stays inactive while the component and its slots are built, because Unity
            // holds back Awake and OnEnable of a component on an inactive object until it is
            // activated, so the buttons start with all three slots assigned.
            bar.SetActive(false);
            IngameBoostButtons buttons = bar.AddComponent<IngameBoostButtons>();
            UIButton[] slots = new UIButton[3];
            for (int i = 0; i < 3; i++)
            {
                slots[i] = GameHost.Child(bar, "Boost" + (i + 1)).AddComponent<UIButton>();
                GameHost.Child(slots[i].gameObject, "Icon").AddComponent<UISprite>();
                GameHost.Child(slots[i].gameObject, "Count").AddComponent<TextMesh>();
            }
            buttons.Boost1 = slots[0];
            buttons.Boost2 = slots[1];
            buttons.Boost3 = slots[2];
            bar.SetActive(true);
            // One frame runs the bar's first update before any button is pressed.
            EngineHost.RunFrame();

            // Using the first slot loads dynamite into the cannon and drops that slot's count to 0
            // at once.
            buttons.UseBoost1();
            Assert.Equal(GameBoost.INGAME_DYNAMITE, data.mainCannon.currentBoost);
            Assert.Equal("0", slots[0].GetComponentInChildren<TextMesh>().text);
            GameScene.Shoot();
            DynamiteStick stick = Object.FindObjectOfType<DynamiteStick>();
            Assert.NotNull(stick);
            // Firing spends the boost, so the cannon goes back to none and the stock to 0.
            Assert.Equal(GameBoost.NONE, data.mainCannon.currentBoost);
            Assert.Equal(0, BoostManager.BoostCount(GameBoost.INGAME_DYNAMITE));

            // It lands on the middle peg of the top row: its neighbours 4.8 away go with it, the
            // row below, 6 away, stays.
            PegBase[] before = GameScene.Pegs();
            // The peg with x between -3 and 0 and y above 8 is the middle one of the top row.
            GameObject target = before.First(p => p.transform.position.x < 0 && p.transform.position.x > -3 && p.transform.position.y > 8).gameObject;
            GameScene.Fly(0.6f);
            // The stick is placed on the peg before the collision so the blast is centred there.
            stick.transform.position = target.transform.position;
            GameScene.Collide(stick.gameObject, target);
            PegBase[] left = GameScene.Pegs();
            // Three pegs go, the target and its two neighbours, and every removed peg lies within
            // 5 of the centre.
            Assert.Equal(before.Length - 3, left.Length);
            Assert.DoesNotContain(target.GetComponent<PegBase>(), left);
            Assert.All(before.Except(left), p => Assert.True(Vector3.Distance(p.transform.position, target.transform.position) < 5));
            Assert.True(data.currentScore > 0);
            Assert.True(GameHost.RunUntil(() => !stick, 1));
        }
    }
}
