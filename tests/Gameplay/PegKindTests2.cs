using System.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class PegKindTests2
    {
        [Fact]
        public void ALevelsUpgradeChancesTurnItsPegsIntoTheNamedKindsAndUnbreakablesStandABallsHits()
        {
            // Level 19 gives one peg each of the five kinds a level can upgrade to by name.
            LevelData data = GameScene.Play(19);
            PegBase[] pegs = Object.FindObjectsOfType<PegBase>();
            Assert.Single(pegs, p => p is SpawnBallPeg);
            Assert.Single(pegs, p => p is WhipPeg);
            Assert.Single(pegs, p => p is NormalPeg n && n.IsYellowPeg);
            PegBase flower = Assert.Single(pegs, p => p.pegType == PegType.UNBREAKABLE);
            PegBase big = Assert.Single(pegs, p => p.pegType == PegType.BIGUNBREAKABLE);

            // A ball bounces off them: no damage, no score, and its last hit stays as it was.
            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, flower.gameObject);
            GameScene.Hit(ball, big.gameObject);
            GameScene.Fly(2);
            Assert.Equal(0, data.currentScore);
            Assert.Null(ball.lastHitPeg);
            Assert.True(flower.gameObject.activeSelf && big.gameObject.activeSelf);
            Assert.False(flower.ScheduledForKill() || big.ScheduledForKill());
        }

        [Fact]
        public void AWhipHitDamagesThePegsAlongItsLineWithinItsRange()
        {
            LevelData data = GameScene.Play(20);
            WhipPeg whip = Object.FindObjectOfType<WhipPeg>();
            PegBase[] row = { GameScene.PegAt(-12, 5), GameScene.PegAt(-6, 5), GameScene.PegAt(6, 5), GameScene.PegAt(12, 5) };
            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, whip.gameObject);
            Assert.Equal(120, data.currentScore);

            // Half a second later it lashes out 10 to each side: the row's pegs 6 away go, those 12 away stay.
            GameScene.Fly(0.6f);
            Assert.Equal(new[] { true, false, false, true }, row.Select(p => p.gameObject.activeSelf));
            Assert.Equal(120 + 200, data.currentScore);
        }

        [Fact]
        public void ASpawnBallPegFreesABallAtEachHitAndItsCagedBallOnTheLast()
        {
            GameScene.Play(20);
            SpawnBallPeg cage = Object.FindObjectOfType<SpawnBallPeg>();
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, cage.gameObject);
            Assert.Equal(2, LevelData.NumBallsAlive());
            Assert.True(cage.cagedBall.activeSelf);
            // After its half-second rest the second hit frees another ball and breaks the cage.
            GameScene.Fly(0.6f);
            GameScene.Hit(ball, cage.gameObject);
            Assert.Equal(3, LevelData.NumBallsAlive());
            Assert.False(cage.cagedBall.activeSelf);
            Assert.True(GameHost.RunUntil(() => !cage, 3));
        }

        [Fact]
        public void ABatNutStandsInForTheComboPegAndTheBallItChargesMakesASpawnBallPegFireMiniBalls()
        {
            // Level 20 holds a bat nut: the first turn picks no combo peg.
            LevelData data = GameScene.Play(20);
            GameScene.Fly(1.5f);
            Assert.Null(data.comboPeg[0]);
            BatNutCollider nut = Object.FindObjectOfType<BatNutCollider>();
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, nut.gameObject);
            Assert.True(ball.BallIsCharge);
            GameScene.Hit(ball, Object.FindObjectOfType<SpawnBallPeg>().gameObject);
            Assert.Equal(5, Object.FindObjectsOfType<Ball>().Count(b => b.name == "MiniBall(Clone)"));
        }

        [Fact]
        public void AClumsyBeeCreepsUntilItBumpsAPegWhichItHitsHardForPointsAndThenFalls()
        {
            LevelData data = GameScene.Play(20);
            ClumsyBee bee = Object.FindObjectOfType<ClumsyBee>();
            float x = bee.transform.position.x;
            GameScene.Fly(0.5f);
            Assert.True(bee.transform.position.x > x);

            // 500 for the bump, and 20 for the peg hit on this turn.
            PegBase peg = GameScene.PegAt(12, 5);
            GameScene.Collide(bee.gameObject, peg.gameObject);
            Assert.True(peg.ScheduledForKill());
            Assert.Equal(520, data.currentScore);
            Assert.True(bee.rigidbody.useGravity);
            x = bee.transform.position.x;
            GameScene.Fly(0.3f);
            Assert.Equal(x, bee.transform.position.x);
        }

        [Fact]
        public void ATeleportSendsTheBallToItsExitAndHoldsTheTurnWhileTheBallIsAway()
        {
            GameScene.Play(19);
            Teleport[] teleports = Object.FindObjectsOfType<Teleport>().OrderBy(t => t.transform.position.x).ToArray();
            Ball ball = GameScene.Shoot();

            teleports[0].gameObject.SendMessage("OnTriggerEnter", ball.collider);
            Assert.Equal(teleports[1].transform.position, ball.transform.position);
            Assert.False(ball.gameObject.activeSelf);
            Assert.False(LevelData.MainHUD.CanShoot);
            Assert.True(GameHost.RunUntil(() => ball.gameObject.activeSelf, 2));
            Assert.Equal(1, LevelData.NumBallsAlive());
            // The exit leads nowhere: a ball entering it stays where it is.
            teleports[1].gameObject.SendMessage("OnTriggerEnter", ball.collider);
            Assert.True(ball.gameObject.activeSelf);
        }

        [Fact]
        public void ASplineCarriesTheGoldenNutUntilABallKnocksItOffAndLaysFlowersAlongItself()
        {
            GameScene.Play(19);
            // The flower spline lays five flowers along its 20 units, 4 apart.
            for (int x = -10; x < 10; x += 4)
            {
                Assert.NotNull(GameScene.PegAt(x, -4));
            }
            GoldenNutPeg nut = Object.FindObjectOfType<GoldenNutPeg>();
            float start = nut.transform.position.x;
            GameScene.Fly(1);
            Assert.True(nut.transform.position.x > start);
            Assert.Equal(12, nut.transform.position.y);

            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, nut.gameObject);
            GameScene.Fly(0.1f);
            Assert.Null(nut.GetComponent<SplineAnimator>());
            Assert.False(nut.rigidbody.isKinematic);
            float knocked = nut.transform.position.x;
            GameScene.Fly(0.5f);
            Assert.Equal(knocked, nut.transform.position.x, 3);
        }

        [Fact]
        public void PegsOnAMoverARotatorAndAWobblerTravelWithThem()
        {
            GameScene.Play(-2);
            PegBase moved = GameScene.PegAt(-9, 3);
            PegBase left = GameScene.PegAt(-3, 3);
            PegBase wobbled = GameScene.PegAt(9, 3);
            GameScene.Fly(2);

            // The mover heads down to its second waypoint, the rotator turns its pegs about its centre,
            // the wobbler bobs within half its height.
            Assert.Equal(-9, moved.transform.position.x, 2);
            Assert.True(moved.transform.position.y < 2);
            Assert.True(left.transform.position.y < 3);
            Assert.Equal(3, Vector3.Distance(left.transform.position, new Vector3(0, 3, 49)), 2);
            Assert.NotEqual(3, wobbled.transform.position.y);
            Assert.True(Mathf.Abs(wobbled.transform.position.y - 3) <= 0.25f);
        }
    }
}
