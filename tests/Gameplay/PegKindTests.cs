/*
 * Checks one peg kind per test on small levels (16 to 20, plus -2). Each test finds the peg by
 * type, hits or collides a ball with it through GameScene, then reads the peg's state, the score,
 * the board or physics. Where an effect plays out over time, Time.timeScale is raised and
 * GameHost.RunUntil waits for it, while GameScene.Fly lets a set span pass between hits. Scores
 * follow the rule the gameplay tests use: a peg's own points plus 20 for each peg hit so far on
 * the shot. The gravity test puts the global Physics.gravity back in a finally block.
 */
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
            // Sorting by -side × x puts the leftmost peg first for -1 and the rightmost first for
            // 1. For pegs at x -5 and 5, side -1 picks -5 and side 1 picks 5.
            return Object.FindObjectsOfType<ExplodingPeg>().OrderBy(p => -side * p.transform.position.x).First();
        }

        [Fact]
        public void AGravityPegTurnsGravityAQuarterAtEachHit()
        {
            GameScene.Play(16);
            GravityPeg peg = Object.FindObjectOfType<GravityPeg>();
            // Gravity is global to the engine, so it is saved here and restored in finally even if
            // an assertion fails.
            Vector3 gravity = Physics.gravity;
            try
            {
                Ball ball = GameScene.Shoot();
                GameScene.Hit(ball, peg.gameObject);
                // A quarter turn maps (x, y) to (-y, x), so a downward (0, -9.81, 0) becomes
                // (9.81, 0, 0).
                Assert.True(Physics.gravity == new Vector3(-gravity.y, gravity.x, 0));
                // Three more quarters make four in all, a full turn, so gravity is back where it
                // started.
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

            // The first hit switches the lit lantern off.
            GameScene.Hit(ball, lantern.gameObject);
            Assert.True(lantern.stopped);
            Assert.False(lantern.halo.activeSelf);
            Assert.False(lantern.trail.enableEmission);
            // The renderer draws its own copy of the assigned material.
            Assert.Equal(lantern.unlitMaterial.name + "(Clone)", lantern.meshRenderer.material.name);
            // A second hit right away falls inside the cooldown and leaves it off.
            GameScene.Hit(ball, lantern.gameObject);
            Assert.True(lantern.stopped);

            // After 0.8 seconds the cooldown is over, so the next hit lights it again.
            GameScene.Fly(0.8f);
            GameScene.Hit(ball, lantern.gameObject);
            Assert.False(lantern.stopped);
            Assert.True(lantern.halo.activeSelf);
            Assert.Equal(lantern.litMaterial.name + "(Clone)", lantern.meshRenderer.material.name);

            // Lit, it rises; past the top it comes back 45 lower.
            Time.timeScale = 4;
            // The height is taken at the moment the lantern is lit: it must rise more than one
            // unit, then wrap round to below that height.
            float y = lantern.transform.position.y;
            Assert.True(GameHost.RunUntil(() => lantern.transform.position.y > y + 1, 2), "the lantern did not rise");
            Assert.True(GameHost.RunUntil(() => lantern.transform.position.y < y, 4), "the lantern did not come back from the top");
        }

        [Fact]
        public void ABlueStarFlowerShedsAPetalAtEachHitAndFiresAStarForEachPetalShedSoFar()
        {
            GameScene.Play(16);
            BlueStarFlower flower = Object.FindObjectOfType<BlueStarFlower>();
            Ball ball = GameScene.Shoot();

            // The first hit sheds one petal and fires one star.
            GameScene.Hit(ball, flower.gameObject);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<StarPeg>().Length == 1, 1));
            // The second hit sheds another petal and fires two stars, one for each petal shed so
            // far, for 1 + 2 = 3 in all.
            GameScene.Hit(ball, flower.gameObject);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<StarPeg>().Length == 3, 1));
            // Two hits leave health 3; the first two petals fade out over the next frames while
            // the third stays.
            Assert.Equal(3, flower.health);
            Assert.True(GameHost.RunUntil(() => !flower.petals[0].activeSelf && !flower.petals[1].activeSelf, 2));
            Assert.True(flower.petals[2].activeSelf);
        }

        [Fact]
        public void ABlastDestroysTheCandyPegsAroundItForTwentyEach()
        {
            LevelData data = GameScene.Play(16);
            SmallCandyPeg[] candies = Object.FindObjectsOfType<SmallCandyPeg>();
            // Level 16 holds three small candy pegs, all within reach of the left exploding peg's
            // blast.
            Assert.Equal(3, candies.Length);
            Time.timeScale = 4;
            Ball ball = GameScene.Shoot();

            // The score is read after the hit so that only the blast's points are measured.
            GameScene.Hit(ball, Exploding(-1).gameObject);
            int score = data.currentScore;
            Assert.True(GameHost.RunUntil(() => candies.All(c => c.isDestroyed), 3));
            // Three candies give 3 × (20 + 20) = 120.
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

            // Two ball hits in a row fall within the coffin's two seconds, so it scores once.
            GameScene.Collide(coffin.gameObject, ball.gameObject);
            GameScene.Collide(coffin.gameObject, ball.gameObject);
            Assert.Equal(coffin.Score, data.currentScore);

            Time.timeScale = 4;
            // The right exploding peg's blast reaches the coffin and breaks it.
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

            // A plain peg is hit first so the ball already has a last hit peg, which the vine must
            // leave in place.
            GameScene.Hit(ball, flower.gameObject);
            GameScene.Hit(ball, vine.gameObject);
            Assert.Same(flower, ball.lastHitPeg);
            // The spark appears where the ball is at the moment of the hit.
            Assert.True(GameObject.Find("HitFlash(Clone)").transform.position == ball.transform.position);
            Assert.True(vine.ScheduledForKill());
            // It shrinks away and leaves the board.
            Time.timeScale = 4;
            Assert.True(GameHost.RunUntil(() => !vine.gameObject.activeSelf, 3));
            // Once cleared, the vine no longer counts as a goal.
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

            // The first ball takes one health and sends the ghost to its second waypoint.
            ghost.gameObject.SendMessage("OnTriggerEnter", ball.collider);
            // While it flies it lets balls through.
            ghost.gameObject.SendMessage("OnTriggerEnter", ball.collider);
            // Health 2 shows the second trigger did no damage.
            Assert.Equal(2, ghost.health);
            Assert.Same(ghost.WayPoints[1], ghost.transform.parent);
            Assert.True(GameHost.RunUntil(() => ghost.transform.localPosition == Vector3.zero, 3));
            // While the ghost holds the blue peg, that peg's collider is off.
            Assert.False(held.collider.enabled);

            // At its last health the ghost leaves the peg at the third waypoint, turns its
            // collider back on and then goes.
            ghost.gameObject.SendMessage("OnTriggerEnter", ball.collider);
            Assert.Equal(1, ghost.health);
            Assert.True(GameHost.RunUntil(() => held.collider.enabled, 3));
            Assert.Same(ghost.WayPoints[2], held.transform.parent);
            Assert.True(GameHost.RunUntil(() => !ghost, 5));
            // The freed peg now counts toward the seven blue pegs.
            GameScene.Hit(ball, held.gameObject);
            Assert.Equal("1/7", GameScene.Progress(data));
        }

        [Fact]
        public void AnIronGateBreaksOnlyForABallCarryingTheCombo()
        {
            LevelData data = GameScene.Play(18);
            // The gate needs the combo, so the test waits for the combo peg to be chosen.
            Assert.True(GameHost.RunUntil(() => data.comboPeg[0] != null, 3));
            IronGate gate = Object.FindObjectOfType<IronGate>();
            int gateScore = gate.score;
            Ball ball = GameScene.Shoot();

            // Without the combo, the ball's hit on the gate scores nothing.
            GameScene.Hit(ball, gate.gameObject);
            Assert.Equal(0, data.currentScore);
            // Hitting the combo peg gives the ball the combo before its second hit on the gate.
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
            // The velocity is read before the frame that swaps the ball, so the ice ball can be
            // checked for the same velocity.
            Vector3 velocity = ball.rigidbody.velocity;
            EngineHost.RunFrame();
            // Unity's overloaded bool check turns false once the ball is destroyed.
            Assert.False(ball);
            IceBall ice = Assert.Single(Object.FindObjectsOfType<IceBall>());
            Assert.True(ice.rigidbody.velocity == velocity);
            Assert.Equal(1, crystal.health);

            // The ice ball is sent into the Finish-tagged object before a new ball is shot.
            ice.gameObject.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag("Finish").collider);
            ball = GameScene.Shoot();
            // The second hit takes the last health, and the crystal is gone within a second.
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
            // The blue peg frozen by the level is picked by isRequired and its FROZENPEG type, and
            // its block is the one at the same position.
            NormalPeg blue = Object.FindObjectsOfType<NormalPeg>().Single(p => p.isRequired && p.pegType == PegType.FROZENPEG);
            PegIceBlock block = blocks.Single(b => b.transform.position == blue.transform.position);
            // A frozen peg cannot be changed into another kind.
            Assert.False(blue.canBeChanged);
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, block.gameObject);
            GameScene.Collide(block.gameObject, ball.gameObject);
            // Its score times its health, and 20 for the one peg hit on this shot.
            Assert.Equal(200 + 20, data.currentScore);
            // Breaking the ice clears the peg inside, turns it back to NORMAL and counts it as 1
            // of 7.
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

            // The first hit sets the cloud snowing and scores its points.
            GameScene.Hit(ball, cloud.gameObject);
            // Hits while it snows are ignored.
            GameScene.Hit(ball, cloud.gameObject);
            Assert.Equal(cloud.score, data.currentScore);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<Snowflake>().Length == 4, 3));

            PegBase peg = GameScene.Flower();
            Snowflake flake = Object.FindObjectOfType<Snowflake>();
            // A flake reaching a peg freezes it, so its type becomes FROZENPEG and a third ice
            // block joins the level's two.
            flake.gameObject.SendMessage("OnTriggerEnter", peg.collider);
            Assert.Equal(PegType.FROZENPEG, peg.pegType);
            Assert.Equal(3, Object.FindObjectsOfType<PegIceBlock>().Length);
            // The flake is used up within a second.
            Assert.True(GameHost.RunUntil(() => !flake, 1));
        }

        [Fact]
        public void ALevelsUpgradeChancesTurnItsPegsIntoTheNamedKindsAndUnbreakablesStandABallsHits()
        {
            // Level 19 gives one peg each of the five kinds a level can upgrade to by name.
            LevelData data = GameScene.Play(19);
            PegBase[] pegs = Object.FindObjectsOfType<PegBase>();
            // Each named kind appears exactly once among all pegs on the board.
            Assert.Single(pegs, p => p is SpawnBallPeg);
            Assert.Single(pegs, p => p is WhipPeg);
            Assert.Single(pegs, p => p is NormalPeg n && n.IsYellowPeg);
            PegBase flower = Assert.Single(pegs, p => p.pegType == PegType.UNBREAKABLE);
            PegBase big = Assert.Single(pegs, p => p.pegType == PegType.BIGUNBREAKABLE);

            // A ball bounces off them: no damage, no score, and its last hit stays as it was.
            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, flower.gameObject);
            GameScene.Hit(ball, big.gameObject);
            // Two seconds pass so that any delayed reaction to the hits would show.
            GameScene.Fly(2);
            Assert.Equal(0, data.currentScore);
            // Neither unbreakable counts as the ball's last hit, so it stays null.
            Assert.Null(ball.lastHitPeg);
            Assert.True(flower.gameObject.activeSelf && big.gameObject.activeSelf);
            Assert.False(flower.ScheduledForKill() || big.ScheduledForKill());
        }

        [Fact]
        public void AWhipHitDamagesThePegsAlongItsLineWithinItsRange()
        {
            LevelData data = GameScene.Play(20);
            WhipPeg whip = Object.FindObjectOfType<WhipPeg>();
            // Four pegs in the whip's row, at 6 and 12 to each side.
            PegBase[] row = { GameScene.PegAt(-12, 5), GameScene.PegAt(-6, 5), GameScene.PegAt(6, 5), GameScene.PegAt(12, 5) };
            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, whip.gameObject);
            Assert.Equal(120, data.currentScore);

            // Half a second later it lashes out 10 to each side: the row's pegs 6 away go, those 12 away stay.
            GameScene.Fly(0.6f);
            // Only the pegs 6 away are gone, since those at 12 are beyond the reach of 10.
            Assert.Equal(new[] { true, false, false, true }, row.Select(p => p.gameObject.activeSelf));
            // The two pegs cleared add 200 to the 120.
            Assert.Equal(120 + 200, data.currentScore);
        }

        [Fact]
        public void ASpawnBallPegFreesABallAtEachHitAndItsCagedBallOnTheLast()
        {
            GameScene.Play(20);
            SpawnBallPeg cage = Object.FindObjectOfType<SpawnBallPeg>();
            Ball ball = GameScene.Shoot();

            // The first hit frees one ball, so two are alive counting the shot one, and the caged
            // ball still shows.
            GameScene.Hit(ball, cage.gameObject);
            Assert.Equal(2, LevelData.NumBallsAlive());
            Assert.True(cage.cagedBall.activeSelf);
            // After its half-second rest the second hit frees another ball and breaks the cage.
            GameScene.Fly(0.6f);
            GameScene.Hit(ball, cage.gameObject);
            // The second hit frees a third ball and hides the caged one, and the cage is destroyed
            // soon after.
            Assert.Equal(3, LevelData.NumBallsAlive());
            Assert.False(cage.cagedBall.activeSelf);
            Assert.True(GameHost.RunUntil(() => !cage, 3));
        }

        [Fact]
        public void ABatNutStandsInForTheComboPegAndTheBallItChargesMakesASpawnBallPegFireMiniBalls()
        {
            // Level 20 holds a bat nut: the first turn picks no combo peg.
            LevelData data = GameScene.Play(20);
            // After 1.5 seconds no combo peg has been chosen, because the bat nut takes its place.
            GameScene.Fly(1.5f);
            Assert.Null(data.comboPeg[0]);
            BatNutCollider nut = Object.FindObjectOfType<BatNutCollider>();
            Ball ball = GameScene.Shoot();

            GameScene.Hit(ball, nut.gameObject);
            Assert.True(ball.BallIsCharge);
            // A charged ball hitting a spawn ball peg fires five mini balls, counted by their
            // clone name.
            GameScene.Hit(ball, Object.FindObjectOfType<SpawnBallPeg>().gameObject);
            Assert.Equal(5, Object.FindObjectsOfType<Ball>().Count(b => b.name == "MiniBall(Clone)"));
        }

        [Fact]
        public void AClumsyBeeCreepsUntilItBumpsAPegWhichItHitsHardForPointsAndThenFalls()
        {
            LevelData data = GameScene.Play(20);
            ClumsyBee bee = Object.FindObjectOfType<ClumsyBee>();
            // The bee's starting x is kept to show that it creeps to the right.
            float x = bee.transform.position.x;
            GameScene.Fly(0.5f);
            Assert.True(bee.transform.position.x > x);

            // 500 for the bump, and 20 for the peg hit on this turn.
            PegBase peg = GameScene.PegAt(12, 5);
            GameScene.Collide(bee.gameObject, peg.gameObject);
            Assert.True(peg.ScheduledForKill());
            Assert.Equal(520, data.currentScore);
            // After its bump the bee falls under gravity, and its x stays fixed over the next 0.3
            // seconds because it no longer creeps.
            Assert.True(bee.rigidbody.useGravity);
            x = bee.transform.position.x;
            GameScene.Fly(0.3f);
            Assert.Equal(x, bee.transform.position.x);
        }

        [Fact]
        public void ATeleportSendsTheBallToItsExitAndHoldsTheTurnWhileTheBallIsAway()
        {
            GameScene.Play(19);
            // Sorted by x, the left teleport is the entrance and the right one the exit.
            Teleport[] teleports = Object.FindObjectsOfType<Teleport>().OrderBy(t => t.transform.position.x).ToArray();
            Ball ball = GameScene.Shoot();

            // Entering the left teleport moves the ball to the exit at once, hides it and blocks
            // new shots until it shows again.
            teleports[0].gameObject.SendMessage("OnTriggerEnter", ball.collider);
            Assert.Equal(teleports[1].transform.position, ball.transform.position);
            Assert.False(ball.gameObject.activeSelf);
            Assert.False(LevelData.MainHUD.CanShoot);
            Assert.True(GameHost.RunUntil(() => ball.gameObject.activeSelf, 2));
            // The ball comes back as the only ball alive, not as a copy.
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
                // x runs -10, -6, -2, 2, 6, giving five places 4 apart.
                Assert.NotNull(GameScene.PegAt(x, -4));
            }
            GoldenNutPeg nut = Object.FindObjectOfType<GoldenNutPeg>();
            float start = nut.transform.position.x;
            // Over one second the spline carries the nut to the right, at a height of 12.
            GameScene.Fly(1);
            Assert.True(nut.transform.position.x > start);
            Assert.Equal(12, nut.transform.position.y);

            Ball ball = GameScene.Shoot();
            GameScene.Hit(ball, nut.gameObject);
            // A tenth of a second after the hit, the nut is off the spline: its animator is
            // removed and physics takes over.
            GameScene.Fly(0.1f);
            Assert.Null(nut.GetComponent<SplineAnimator>());
            Assert.False(nut.rigidbody.isKinematic);
            float knocked = nut.transform.position.x;
            GameScene.Fly(0.5f);
            // Its x then holds to three decimal places over the next half second.
            Assert.Equal(knocked, nut.transform.position.x, 3);
        }

        [Fact]
        public void PegsOnAMoverARotatorAndAWobblerTravelWithThem()
        {
            GameScene.Play(-2);
            // Pegs are found at their starting spots before any time passes.
            PegBase moved = GameScene.PegAt(-9, 3);
            PegBase left = GameScene.PegAt(-3, 3);
            PegBase wobbled = GameScene.PegAt(9, 3);
            GameScene.Fly(2);

            // The mover heads down to its second waypoint, the rotator turns its pegs about its centre,
            // the wobbler bobs within half its height.
            Assert.Equal(-9, moved.transform.position.x, 2);
            Assert.True(moved.transform.position.y < 2);
            Assert.True(left.transform.position.y < 3);
            // The rotated peg keeps its distance of 3 from the rotator's centre at (0, 3, 49),
            // having started 3 to its left at (-3, 3).
            Assert.Equal(3, Vector3.Distance(left.transform.position, new Vector3(0, 3, 49)), 2);
            Assert.NotEqual(3, wobbled.transform.position.y);
            // The test takes half the wobbler's height as 0.25, so the peg stays between y 2.75
            // and 3.25.
            Assert.True(Mathf.Abs(wobbled.transform.position.y - 3) <= 0.25f);
        }
    }
}
