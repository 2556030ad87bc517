/*
 * Builds game_scene's objects in code and drives play for the level tests. Play and Enter hook
 * EngineHost.LevelLoaded so that the first load after the given start calls Make. Make builds the
 * camera, managers, floor, HUD, cannon and popups, then the Map with its LevelData last. Each
 * builder keeps its root inactive while wiring fields, since Unity runs Awake only once an object
 * is active, so the scripts wake with their references set. Shoot, Fly, Hit and Drop then feed
 * input, time and contacts, and PegAt, Pegs, Flower and Progress read the board.
 */
using System.Linq;
using Assets.Cysavan.Flowerpop.GUI;
using Assets.Cysavan.Flowerpop.GUI.IngamePopups;
using Assets.Cysavan.Flowerpop.GUI.IngamePopups.LevelComplete;
using Tests.Economy;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    /// <summary>
    /// Starts a level as the game does, making game_scene's root objects as its scene holds them
    /// (a scene is not written): the camera, the floor, the cannon with its ball, the HUD (score
    /// bar, moves label, objectives, bonus bucket, flower-dust bar), the popups LevelData finds
    /// under "GUI", and the `Map` with its LevelData, which loads the level file; then shoots and
    /// hands the ball the contacts the engine would report.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// Signs in, waits for the first game_scene, then starts the given level as the level popup
        /// does (game_scene loaded again), making the scene's objects as it loads, and runs frames
        /// until the level is set up.
        /// </summary>
        public static LevelData Play(int level)
        {
            // Starts a fresh engine in loadScreen with a new data folder, so a new player signs
            // in; the wait below checks that the game reaches game_scene on its own.
            GameHost.Start();
            // A new program starts with no game state; the static one is left from the last level.
            GameStateContainer.currentState = GameState.PAUSED;
            // Waits up to RunUntil's default limit of ten seconds for the first game_scene load
            // after sign-in.
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"), "game_scene was not loaded");
            // The level is set on the static before the reload, as the level popup does, so the
            // LevelData made for the new load reads it.
            LevelData.levelIndexToLoad = level;
            return Enter(() => Application.LoadLevel("game_scene"));
        }

        /// <summary>Makes game_scene's objects when the given start loads it, and runs frames until the level is set up.</summary>
        public static LevelData Enter(System.Action start)
        {
            // data is written by the load handler and read by both waits below; it stays null
            // until a load fires.
            LevelData data = null;
            // The ?? makes only the first load build the scene: a later load while the handler is
            // still hooked keeps the same LevelData instead of making a second set of objects.
            System.Action<string> loaded = name => data = data ?? Make();
            EngineHost.LevelLoaded += loaded;
            start();
            GameHost.RunUntil(() => data != null, 3);
            // The handler is unhooked after the three-second wait whether or not a load came, so
            // later loads in this or another test build nothing.
            EngineHost.LevelLoaded -= loaded;
            // A null data here means no load fired in time; the assertion then fails with its
            // message rather than with a null reference.
            Assert.True(GameHost.RunUntil(() => data != null && data.CannonIsReddy, 5), "the level did not start");
            return data;
        }

        /// <summary>
        /// Order matters: the camera, managers, floor, HUD, cannon and GUI popups all exist before
        /// the Map is activated, so LevelData finds them when it wakes.
        /// </summary>
        private static LevelData Make()
        {
            // Tagged MainCamera so Camera.main returns it; placed at y 5.
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 5, 0);
            // AudioManager and FlowerDustManager may survive from an earlier load in the same
            // engine; a new one is made only when none is found.
            if (Object.FindObjectOfType<AudioManager>() == null)
            {
                EconomyScene.SoundPlayer();
            }
            if (FlowerDustManager.Instance == null)
            {
                // The manager keeps itself across scenes; a fresh engine needs a new one.
                new GameObject("FlowerDustManager").AddComponent<FlowerDustManager>();
            }
            // Tagged Finish so Drop can find it, and its BoxCollider gives Collide a collider to
            // report. It sits at y -20, below the cannon at y 20, on the same z of 49.
            GameObject floor = new GameObject("Floor") { tag = "Finish" };
            floor.AddComponent<BoxCollider>();
            floor.transform.position = new Vector3(0, -20, 49);

            // The HUD root's Camera is also the camera that DustBar hands to the flower-dust bar.
            GameObject hud = new GameObject("GUI Camera");
            hud.AddComponent<Camera>();
            TextMesh movesLabel = GameHost.Child(hud, "MovesLabel").AddComponent<TextMesh>();
            TextMesh targetScore = GameHost.Child(hud, "TargetScore").AddComponent<TextMesh>();
            GameObject objectives = GameHost.Child(hud, "Objectives");
            GameHost.Child(objectives, "Text").AddComponent<TextMesh>();
            GameHost.Child(hud, "ScoreLabel");
            GameHost.Child(hud, "ProgressBar").tag = "ProgressBar";
            Scoreboard(GameHost.Child(hud, "Scoreboard"));
            DustBar(hud);

            Cannon();
            GameObject gui = new GameObject("GUI");
            OutOfMoves(GameHost.Child(gui, "Out of moves"));
            AutoDestruct done = GameHost.Child(gui, "Level Done").AddComponent<AutoDestruct>();
            done.destructInSeconds = 0.6f;
            done.animations = new Animation[0];
            LevelCompleted(GameHost.Child(gui, "Level Completed"));
            GameHost.Child(gui, "NoLives");

            GameObject map = new GameObject("Map");
            // Kept inactive until every field below is set, so LevelData wakes with its peg
            // groups, labels, objectives, bonus bucket and moves container in place.
            map.SetActive(false);
            LevelData data = map.AddComponent<LevelData>();
            // loadFromJSON makes LevelData take the level from its file. Each peg group gets an
            // empty holder here; bigUnbreakablePegs also gets one of the UnbreakablePegs type.
            data.loadFromJSON = true;
            data.explosivePegs = new LevelData.ExplosivePegs();
            data.spawnBallPegs = new LevelData.SpawnBallPegs();
            data.bluePegs = new LevelData.BluePegs();
            data.yellowPegs = new LevelData.YellowPegs();
            data.rubberPegs = new LevelData.RubberPegs();
            data.whipPegs = new LevelData.WhipPegs();
            data.hivePegs = new LevelData.HivePegs();
            data.unbreakablePegs = new LevelData.UnbreakablePegs();
            data.iceBlocks = new LevelData.IceBlocks();
            data.bigUnbreakablePegs = new LevelData.UnbreakablePegs();
            data.movesLabel = movesLabel;
            data.targetScoreText = targetScore;
            data.objectives = objectives;
            data.bonusBallContainer = BonusBucket(hud);
            // The moves container gets two squirrel children, plus its tween, spring and trail
            // components on the same object.
            MovesContainer moves = GameHost.Child(hud, "Moves").AddComponent<MovesContainer>();
            moves.Squirrels = new[] { GameHost.Child(moves.gameObject, "Squirrel1"), GameHost.Child(moves.gameObject, "Squirrel2") };
            moves.squirrelMovement = moves.gameObject.AddComponent<TweenPosition>();
            moves.squirrelReload = moves.gameObject.AddComponent<SpringPosition>();
            moves.tail = moves.gameObject.AddComponent<TrailRenderer>();
            data.movesContainer = moves;
            // Activating the Map last wakes LevelData with everything above in place; Enter then
            // waits for the cannon to be ready.
            map.SetActive(true);
            return data;
        }

        /// <summary>The ball the cannon shoots last, or null.</summary>
        private static Ball LastBall()
        {
            // Takes the last of the balls the engine finds, relying on its search order; with no
            // ball in the scene it returns null.
            Ball[] balls = Object.FindObjectsOfType<Ball>();
            return balls.Length == 0 ? null : balls[balls.Length - 1];
        }

        /// <summary>Taps the screen (press, then release), as the player fires the cannon.</summary>
        private static void Tap()
        {
            // Press and release go on separate frames, at screen point (100, 100), so the game
            // sees the pointer go down on one frame and up on the next.
            EngineHost.SetPointer(new Vector3(100, 100, 0), true);
            EngineHost.RunFrame();
            EngineHost.SetPointer(new Vector3(100, 100, 0), false);
            EngineHost.RunFrame();
        }

        /// <summary>Fires the cannon once it may shoot and returns the ball in play.</summary>
        public static Ball Shoot()
        {
            // Shooting spends a ball, so the count dropping below this value is the sign that the
            // shot left.
            int before = LevelData.MainHUD.NumBalls;
            Assert.True(GameHost.RunUntil(() =>
            {
                // A tap is sent only on frames where the cannon may shoot and is not reloading. It
                // is repeated on each polled frame until the count drops or ten seconds pass.
                if (LevelData.MainHUD.CanShoot && !LevelData.MainHUD.mainCannon.IsReloading)
                {
                    Tap();
                }
                return LevelData.MainHUD.NumBalls < before;
            }, 10), "the cannon did not shoot");
            // The ball starts on the next frame.
            EngineHost.RunFrame();
            return LastBall();
        }

        /// <summary>Runs frames for the given seconds of game time, as a ball flies.</summary>
        public static void Fly(float seconds)
        {
            // end is in game time. The wait limit divides the span by timeScale and adds one: 2
            // seconds at timeScale 0.5 allow up to 5.
            float end = Time.time + seconds;
            GameHost.RunUntil(() => Time.time >= end, seconds / Time.timeScale + 1);
        }

        /// <summary>Hands the ball a collision with the object, as the engine reports a contact.</summary>
        public static void Hit(Ball ball, GameObject target)
        {
            Collide(ball.gameObject, target);
        }

        /// <summary>Hands the body a collision with the other object.</summary>
        public static void Collide(GameObject body, GameObject other)
        {
            // SendMessage calls OnCollisionEnter on every component of body that has it. The
            // Collision holds only other's collider, so other needs one, as the floor's
            // BoxCollider provides.
            body.SendMessage("OnCollisionEnter", new Collision { collider = other.collider });
        }

        /// <summary>The ball falls out at the bottom.</summary>
        public static void Drop(Ball ball)
        {
            // Uses the Finish-tagged floor that Make builds; before Make has run there is none to
            // find.
            Hit(ball, GameObject.FindGameObjectWithTag("Finish"));
        }

        private static void Cannon()
        {
            // The cannon's root stays inactive while its parts are wired, so PeggleCannon wakes
            // with them set.
            GameObject root = new GameObject("Cannon") { tag = "MainCannon" };
            root.SetActive(false);
            root.transform.position = new Vector3(0, 20, 49);
            root.AddComponent<MeshRenderer>();
            PeggleCannon cannon = root.AddComponent<PeggleCannon>();
            // The spawn point is a child of the pivot, 2 units below it, so it moves with the
            // pivot as the pivot turns.
            cannon.rotatePosition = GameHost.Child(root, "Pivot").transform;
            cannon.spawnPosition = GameHost.Child(cannon.rotatePosition.gameObject, "Spawn").transform;
            cannon.spawnPosition.localPosition = new Vector3(0, -2, 0);
            // The ball comes from a Resources asset named Ball; the cast expects that asset to be
            // a GameObject.
            cannon.ball = (GameObject)Resources.Load("Ball");
            cannon.loadedSquirrel = GameHost.Child(root, "Squirrel");
            cannon.loadedDynamite = GameHost.Child(root, "Dynamite", false);
            cannon.loadedChain = GameHost.Child(root, "Chain", false);
            cannon.loadedGiant = GameHost.Child(root, "Giant", false);
            // The squirrel is the loaded item and the only loaded item made active; dynamite,
            // chain and giant start inactive.
            cannon.loadedItem = cannon.loadedSquirrel;
            root.SetActive(true);
        }

        private static void Scoreboard(GameObject board)
        {
            // Inactive while the GUIController's fields are set; the two reached icons stay
            // inactive after the board is switched on.
            board.SetActive(false);
            GUIController gui = board.AddComponent<GUIController>();
            gui.ThreeStars = GameHost.Child(board, "ThreeStars");
            gui.TwoStars = GameHost.Child(board, "TwoStars");
            gui.OneStar = GameHost.Child(board, "OneStar");
            gui.OneStarMarker = GameHost.Child(board, "OneStarMarker");
            gui.TwoStarMarker = GameHost.Child(board, "TwoStarMarker");
            gui.ThreeStarMarker = GameHost.Child(board, "ThreeStarMarker");
            gui.scoreBar = GameHost.Child(board, "ScoreBar").AddComponent<UIFilledSprite>();
            gui.scoreLabel = GameHost.Child(board, "Score").AddComponent<TextMesh>();
            gui.flowerIcon = GameHost.Child(board, "FlowerIcon");
            gui.acornIcon = GameHost.Child(board, "AcornIcon");
            gui.starIcon = GameHost.Child(board, "StarIcon");
            gui.ClearAllIcon = GameHost.Child(board, "ClearAllIcon");
            gui.TargetScoreReachedIcon = GameHost.Child(board, "TargetScoreReached", false);
            gui.ObjectiveReachedIcon = GameHost.Child(board, "ObjectiveReached", false);
            gui.objectiveBackdrop = GameHost.Child(board, "ObjectiveBackdrop");
            gui.scoreBackdropGlow = GameHost.Child(board, "ScoreGlow").AddComponent<UISprite>();
            gui.objectiveBackdropGlow = GameHost.Child(board, "ObjectiveGlow").AddComponent<UISprite>();
            gui.scoreReachedGlow = GameHost.Child(board, "ScoreReachedGlow").AddComponent<UISprite>();
            board.SetActive(true);
        }

        private static void DustBar(GameObject hud)
        {
            // Built inactive, then switched on once the bar has its camera, renderer and
            // particles; the Fill sprite sits under FDBar.
            GameObject root = GameHost.Child(hud, "FlowerDustBar3DPosition");
            root.SetActive(false);
            FlowerDustBar3DPosition bar = root.AddComponent<FlowerDustBar3DPosition>();
            bar.FDCamera = hud.GetComponent<Camera>();
            GameObject fdBar = GameHost.Child(root, "FDBar");
            bar.FDBar = fdBar.transform;
            bar.FDBarRenderer = fdBar.AddComponent<MeshRenderer>();
            GameHost.Child(fdBar, "Fill").AddComponent<UIFilledSprite>();
            bar.fullParticles = GameHost.Child(root, "Full").AddComponent<ParticleSystem>();
            root.SetActive(true);
        }

        private static BonusBallContainer BonusBucket(GameObject hud)
        {
            GameObject root = GameHost.Child(hud, "BonusBallContainer");
            root.SetActive(false);
            // The bucket stands at (20, 50, 40); its ball and the inside and outside positions are
            // children of its root.
            root.transform.position = new Vector3(20, 50, 40);
            BonusBallContainer bucket = root.AddComponent<BonusBallContainer>();
            bucket.arrow1 = GameHost.Child(root, "Arrow1").AddComponent<ParticleSystem>();
            bucket.arrow2 = GameHost.Child(root, "Arrow2").AddComponent<ParticleSystem>();
            bucket.arrow3 = GameHost.Child(root, "Arrow3").AddComponent<ParticleSystem>();
            bucket.Ball = GameHost.Child(root, "Ball");
            bucket.BallPositionInBucket = GameHost.Child(root, "InBucket").transform;
            bucket.BallPositionOutsideBucket = GameHost.Child(root, "OutsideBucket").transform;
            root.SetActive(true);
            return bucket;
        }

        private static void OutOfMoves(GameObject root)
        {
            // The out-of-moves popup holds two objectives, a coin label, an anchor and an inactive
            // LevelFailed child, which has its own avatar template and anchor.
            OutOfMovesPopup popup = root.AddComponent<OutOfMovesPopup>();
            popup.objectiveOne = Objective(root, "ObjectiveOne");
            popup.objectiveTwo = Objective(root, "ObjectiveTwo");
            popup.CoinText = GameHost.Child(root, "Coins").AddComponent<TextMesh>();
            popup.anchor = GameHost.Child(root, "Anchor").AddComponent<UIAnchor>();
            GameObject failed = GameHost.Child(root, "LevelFailed", false);
            popup.levelFailed = failed.AddComponent<LevelFailedPopup>();
            popup.levelFailed.AvatarSystem = AvatarTemplate(failed);
            popup.levelFailed.anchor = GameHost.Child(failed, "Anchor").AddComponent<UIAnchor>();
        }

        private static void LevelCompleted(GameObject root)
        {
            // Level Completed carries the score counter and the dust depositor beside the popup,
            // and its highscore popup is built by Highscores under it.
            root.AddComponent<LevelCompleteScoreCounter>();
            root.AddComponent<FlowerDustDepositor>();
            LevelCompletePopup popup = root.AddComponent<LevelCompletePopup>();
            popup.AvatarSystem = AvatarTemplate(root);
            popup.anchor = GameHost.Child(root, "Anchor").AddComponent<UIAnchor>();
            popup.LevelName = GameHost.Child(root, "LevelName").AddComponent<TextMesh>();
            popup.ButtonTextMesh = GameHost.Child(root, "NextLvlBtn").AddComponent<TextMesh>();
            GameHost.Child(root, "Owl").AddComponent<Animator>();
            foreach (string star in new[] { "star1", "star2", "star3" })
            {
                GameHost.Child(root, star).AddComponent<UISprite>();
            }
            GameHost.Child(root, "NewHighscore");
            GameHost.Child(root, "ScoreText").AddComponent<TextMesh>();
            GameHost.Child(root, "BestScore").AddComponent<TextMesh>();
            GameHost.Child(root, "DustBar").AddComponent<UIFilledSprite>();
            GameHost.Child(root, "FlowerDustFX");
            popup.highscorePopup = Highscores(root);
        }

        /// <summary>The highscore popup (inactive until opened) with its box template, under parent.</summary>
        internal static HighscorePopup Highscores(GameObject parent)
        {
            // The root starts inactive, so HighscorePopup wakes only when the popup is opened.
            GameObject root = GameHost.Child(parent, "Highscores");
            root.SetActive(false);
            HighscorePopup popup = root.AddComponent<HighscorePopup>();
            popup.fbButton = GameHost.Child(root, "FacebookButton");
            popup.loadingIcon = GameHost.Child(root, "Loading");
            popup.ConnectText = GameHost.Child(root, "ConnectText");
            popup.InviteText = GameHost.Child(root, "InviteText");
            popup.inviteAFriendIcon = GameHost.Child(root, "InviteIcon");
            popup.BestScoreHolder = GameHost.Child(root, "BestScore");
            popup.ScoreText = GameHost.Child(popup.BestScoreHolder, "Score").AddComponent<TextMesh>();
            popup.GradientsHolder = new GameObject[0];
            popup.highscoreBoxParent = GameHost.Child(root, "Boxes");
            // The box template stays inactive, like a prefab outside the scene, and is handed over
            // as highscoreBoxPrefab.
            GameObject box = GameHost.Child(root, "BoxTemplate", false);
            HighscoreListPosition position = box.AddComponent<HighscoreListPosition>();
            position.Image = GameHost.Child(box, "Image").AddComponent<FriendImage>();
            position.PlayerName = GameHost.Child(box, "Name").AddComponent<TextMesh>();
            position.Score = GameHost.Child(box, "Score").AddComponent<TextMesh>();
            position.Rank = GameHost.Child(box, "Rank").AddComponent<TextMesh>();
            // The template has three stars, Star0 to Star2, and each star gets On and Off
            // children.
            position.Stars = new StarToggle[3];
            for (int i = 0; i < 3; i++)
            {
                position.Stars[i] = GameHost.Child(box, "Star" + i).AddComponent<StarToggle>();
                position.Stars[i].On = GameHost.Child(position.Stars[i].gameObject, "On");
                position.Stars[i].Off = GameHost.Child(position.Stars[i].gameObject, "Off");
            }
            popup.highscoreBoxPrefab = box;
            return popup;
        }

        /// <summary>The avatar the popups copy: kept inactive, as a prefab is not in the scene.</summary>
        public static GameObject AvatarTemplate(GameObject parent)
        {
            // Made inactive under parent so the template itself never shows; Avatar gets one
            // texture object and no extras.
            GameObject avatar = GameHost.Child(parent, "AvatarSystem", false);
            Avatar a = avatar.AddComponent<Avatar>();
            a.Textures = new[] { GameHost.Child(avatar, "Texture") };
            a.Extras = new GameObject[0];
            return avatar;
        }

        /// <summary>
        /// Each objective gets a Text label plus Gradient, Background and Line sprites; OutOfMoves
        /// makes two of them.
        /// </summary>
        private static GameObject Objective(GameObject parent, string name)
        {
            GameObject objective = GameHost.Child(parent, name);
            GameHost.Child(objective, "Text").AddComponent<TextMesh>();
            GameHost.Child(objective, "Gradient").AddComponent<UISprite>();
            GameHost.Child(objective, "Background").AddComponent<UISprite>();
            GameHost.Child(objective, "Line").AddComponent<UISprite>();
            return objective;
        }

        /// <summary>The peg on the board at the given point, or null.</summary>
        internal static PegBase PegAt(float x, float y)
        {
            foreach (PegBase peg in Object.FindObjectsOfType<PegBase>())
            {
                // The Vector3 position becomes a Vector2, dropping z, so only x and y are matched
                // within 0.5; the first match in search order wins.
                if (Vector2.Distance(peg.transform.position, new Vector2(x, y)) < 0.5f)
                {
                    return peg;
                }
            }
            return null;
        }

        /// <summary>The pegs still on the board and not hit to death, left to right.</summary>
        internal static PegBase[] Pegs()
        {
            // Sorting by x gives the tests a fixed left-to-right order to index into.
            return Object.FindObjectsOfType<PegBase>().Where(p => p.gameObject.activeInHierarchy && !p.isDestroyed && !p.ScheduledForKill()).OrderBy(p => p.transform.position.x).ToArray();
        }

        /// <summary>A flower peg that is not a goal and not the combo peg.</summary>
        internal static PegBase Flower()
        {
            // First throws InvalidOperationException when no peg matches. Both the NormalPeg
            // pattern and the NORMAL pegType must hold, and IsCombo leaves out the combo peg.
            return Pegs().First(p => p is NormalPeg n && p.pegType == PegType.NORMAL && !p.isRequired && !n.IsCombo());
        }

        /// <summary>The level's objective counter, as the HUD shows it.</summary>
        internal static string Progress(LevelData data)
        {
            // Asks the level's objective for its counter text, passing the map settings it belongs
            // to.
            return data.mapSettings.Objective.ProgressCounterText(data.mapSettings);
        }
    }
}
