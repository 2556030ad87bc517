using System.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    /// <summary>What each peg kind the levels place does when it is hit.</summary>
    public class PegKindTests
    {
        /// <summary>The level's exploding peg farthest to the given side (-1 left, 1 right).</summary>
        private static ExplodingPeg Exploding(int side)
        {
            return Object.FindObjectsOfType<ExplodingPeg>().OrderBy(p => -side * p.transform.position.x).First();
        }

        [Fact]
        public void AGravityPegTurnsGravityAQuarterAtEachHit()
        {
            GameScene.Play(16);
            GravityPeg peg = Object.FindObjectOfType<GravityPeg>();
            Vector3 gravity = Physics.gravity;
            try
            {
                Ball ball = GameScene.Shoot();
                GameScene.Hit(ball, peg.gameObject);
                Assert.True(Physics.gravity == new Vector3(-gravity.y, gravity.x, 0));
                for (int i = 0; i < 3; i++)
                {
                    GameScene.Hit(ball, peg.gameObject);
                }
                Assert.True(Physics.gravity == gravity);
            }
            finally
            {
                Physics.gravity = gravity;
            }
        }

        [Fact]
        public void ABallHitSwitchesALanternOffOrOnButNotTwiceWithinItsCooldown()
        {
            GameScene.Play(16);
            LanternPeg lantern = Object.FindObjectOfType<LanternPeg>();
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, lantern.gameObject);
            Assert.True(lantern.stopped);
            Assert.False(lantern.halo.activeSelf);
            Assert.False(lantern.trail.enableEmission);
            Assert.Same(lantern.unlitMaterial, lantern.meshRenderer.material);
            GameScene.Hit(ball, lantern.gameObject);
            Assert.True(lantern.stopped);

            GameScene.Fly(0.8f);
            GameScene.Hit(ball, lantern.gameObject);
            Assert.False(lantern.stopped);
            Assert.True(lantern.halo.activeSelf);
            Assert.Same(lantern.litMaterial, lantern.meshRenderer.material);
        }

        [Fact]
        public void ABlueStarFlowerShedsAPetalAtEachHitAndFiresAStarForEachPetalShedSoFar()
        {
            GameScene.Play(16);
            BlueStarFlower flower = Object.FindObjectOfType<BlueStarFlower>();
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, flower.gameObject);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<StarPeg>().Length == 1, 1));
            GameScene.Hit(ball, flower.gameObject);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<StarPeg>().Length == 3, 1));
            Assert.Equal(3, flower.health);
            Assert.True(GameHost.RunUntil(() => !flower.petals[0].activeSelf && !flower.petals[1].activeSelf, 2));
            Assert.True(flower.petals[2].activeSelf);
        }

        [Fact]
        public void ABlastDestroysTheCandyPegsAroundItForTwentyEach()
        {
            LevelData data = GameScene.Play(16);
            SmallCandyPeg[] candies = Object.FindObjectsOfType<SmallCandyPeg>();
            Assert.Equal(3, candies.Length);
            Time.timeScale = 4;
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, Exploding(-1).gameObject);
            int score = data.currentScore;
            Assert.True(GameHost.RunUntil(() => candies.All(c => c.isDestroyed), 3));
            Assert.All(candies, c => Assert.False(c.gameObject.activeSelf));
            // 20 a candy, and 20 more for the one peg hit on this shot.
            Assert.Equal(score + 3 * (20 + 20), data.currentScore);
        }

        [Fact]
        public void ACoffinScoresOnceInTwoSecondsOfBallHitsAndABlastBreaksIt()
        {
            LevelData data = GameScene.Play(16);
            Coffin coffin = Object.FindObjectOfType<Coffin>();
            Ball ball = GameScene.Shoot();

            GameScene.Collide(coffin.gameObject, ball.gameObject);
            GameScene.Collide(coffin.gameObject, ball.gameObject);
            Assert.Equal(coffin.Score, data.currentScore);

            Time.timeScale = 4;
            GameScene.Hit(ball, Exploding(1).gameObject);
            int score = data.currentScore;
            Assert.True(GameHost.RunUntil(() => !coffin, 3));
            // 150 for the coffin, which the blast counts again, doubled for its one hit.
            Assert.Equal(score + 150 + 300, data.currentScore);
        }

        [Fact]
        public void AVineSparksAndClearsWithoutBecomingTheBallsLastPeg()
        {
            GameScene.Play(17);
            VinePeg vine = Object.FindObjectOfType<VinePeg>();
            Ball ball = GameScene.Shoot();
            // Every peg is a goal on this level.
            PegBase flower = GameScene.Pegs().First(p => p.pegType == PegType.NORMAL);

            GameScene.Hit(ball, flower.gameObject);
            GameScene.Hit(ball, vine.gameObject);
            Assert.Same(flower, ball.lastHitPeg);
            Assert.True(GameObject.Find("HitFlash(Clone)").transform.position == ball.transform.position);
            Assert.True(vine.ScheduledForKill());
            // It shrinks away and leaves the board.
            Time.timeScale = 4;
            Assert.True(GameHost.RunUntil(() => !vine.gameObject.activeSelf, 3));
            Assert.False(vine.isRequired);
        }

        [Fact]
        public void AGhostHopsToItsNextWaypointAtEachBallAndFreesTheBluePegItHoldsAtItsLastHealth()
        {
            LevelData data = GameScene.Play(18);
            GhostPeg ghost = Object.FindObjectOfType<GhostPeg>();
            NormalPeg held = ghost.TrappedPeg;
            Assert.Equal("0/7", GameScene.Progress(data));
            Time.timeScale = 4;
            // On loading it flies to its first waypoint.
            Assert.True(GameHost.RunUntil(() => ghost.transform.parent == ghost.WayPoints[0] && ghost.transform.localPosition == Vector3.zero, 3));
            Ball ball = GameScene.Shoot();

            ghost.gameObject.SendMessage("OnTriggerEnter", ball.collider);
            // While it flies it lets balls through.
            ghost.gameObject.SendMessage("OnTriggerEnter", ball.collider);
            Assert.Equal(2, ghost.health);
            Assert.Same(ghost.WayPoints[1], ghost.transform.parent);
            Assert.True(GameHost.RunUntil(() => ghost.transform.localPosition == Vector3.zero, 3));
            Assert.False(held.collider.enabled);

            ghost.gameObject.SendMessage("OnTriggerEnter", ball.collider);
            Assert.Equal(1, ghost.health);
            Assert.True(GameHost.RunUntil(() => held.collider.enabled, 3));
            Assert.Same(ghost.WayPoints[2], held.transform.parent);
            Assert.True(GameHost.RunUntil(() => !ghost, 5));
            GameScene.Hit(ball, held.gameObject);
            Assert.Equal("1/7", GameScene.Progress(data));
        }

        [Fact]
        public void AnIronGateBreaksOnlyForABallCarryingTheCombo()
        {
            LevelData data = GameScene.Play(18);
            Assert.True(GameHost.RunUntil(() => data.comboPeg[0] != null, 3));
            IronGate gate = Object.FindObjectOfType<IronGate>();
            int gateScore = gate.score;
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, gate.gameObject);
            Assert.Equal(0, data.currentScore);
            GameScene.Hit(ball, data.comboPeg[0]);
            int score = data.currentScore;
            GameScene.Hit(ball, gate.gameObject);
            // Its score, and 20 for the one peg hit on this shot; then it is open and scores no more.
            Assert.Equal(score + gateScore + 20, data.currentScore);
            Assert.Equal(0, gate.score);
            Time.timeScale = 4;
            Assert.True(GameHost.RunUntil(() => !gate, 5));
        }

        [Fact]
        public void ABallHittingAnIceCrystalTurnsIntoAnIceBallAndTheCrystalBreaksOnItsLastHealth()
        {
            GameScene.Play(18);
            PegIceCrystal crystal = Object.FindObjectOfType<PegIceCrystal>();
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, crystal.gameObject);
            Vector3 velocity = ball.rigidbody.velocity;
            EngineHost.RunFrame();
            Assert.False(ball);
            IceBall ice = Assert.Single(Object.FindObjectsOfType<IceBall>());
            Assert.True(ice.rigidbody.velocity == velocity);
            Assert.Equal(1, crystal.health);

            ice.gameObject.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag("Finish").collider);
            ball = GameScene.Shoot();
            GameScene.Hit(ball, crystal.gameObject);
            Assert.True(GameHost.RunUntil(() => !crystal, 1));
        }

        [Fact]
        public void TheLevelsIceFreezesItsMarkedPegsAndABallBreakingTheIceClearsThePegInside()
        {
            LevelData data = GameScene.Play(18);
            // The forced blue peg, and the other marked peg at its chance of 100.
            PegIceBlock[] blocks = Object.FindObjectsOfType<PegIceBlock>();
            Assert.Equal(2, blocks.Length);
            NormalPeg blue = Object.FindObjectsOfType<NormalPeg>().Single(p => p.isRequired && p.pegType == PegType.FROZENPEG);
            PegIceBlock block = blocks.Single(b => b.transform.position == blue.transform.position);
            Assert.False(blue.canBeChanged);
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, block.gameObject);
            GameScene.Collide(block.gameObject, ball.gameObject);
            // Its score times its health, and 20 for the one peg hit on this shot.
            Assert.Equal(200 + 20, data.currentScore);
            Assert.False(blue.gameObject.activeSelf);
            Assert.Equal(PegType.NORMAL, blue.pegType);
            Assert.Equal("1/7", GameScene.Progress(data));
        }

        [Fact]
        public void ABallMakesTheSnowCloudSnowAndAFlakeFreezesThePegItReaches()
        {
            LevelData data = GameScene.Play(18);
            SnowCloud cloud = Object.FindObjectOfType<SnowCloud>();
            Time.timeScale = 4;
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, cloud.gameObject);
            // Hits while it snows are ignored.
            GameScene.Hit(ball, cloud.gameObject);
            Assert.Equal(cloud.score, data.currentScore);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<Snowflake>().Length == 4, 3));

            PegBase peg = GameScene.Flower();
            Snowflake flake = Object.FindObjectOfType<Snowflake>();
            flake.gameObject.SendMessage("OnTriggerEnter", peg.collider);
            Assert.Equal(PegType.FROZENPEG, peg.pegType);
            Assert.Equal(3, Object.FindObjectsOfType<PegIceBlock>().Length);
            Assert.True(GameHost.RunUntil(() => !flake, 1));
        }
    }
}
