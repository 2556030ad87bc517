/*
 * Runs one level of a peg-shooting game from a single scene object. Awake reads the level's
 * MapSettings into shot counts and star thresholds. The Start coroutine then optionally loads the
 * layout, randomly turns eligible pegs into special kinds and places ice blocks before setting the
 * state to RUNNING. During play, FixedUpdate checks every half second for the end of a turn and
 * calls HandleBetweenShots, which kills the hit pegs, picks new combo pegs and, after a delay,
 * checks for a win or a loss. AddScore adds points and feeds the combo bonus, the bonus-ball meter
 * and the win check. A win switches GameStateContainer to WIN_BONUS_MODE and plays one end-bonus
 * coroutine before levelCompleted saves progress, while a loss opens the out-of-moves popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.GameModes;
using Ionic.Zlib;
using LevelSerializer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class LevelData : SweetMonoBehaviour
{
	/// <summary>
	/// Set to the latest instance in Awake; static helpers and methods such as Lose,
	/// UpdateMovesCounter, SetCannonState and Idle read level state through it.
	/// </summary>
	public static LevelData MainHUD;

	/// <summary>
	/// Only used when loadFromJSON is set and the value is nonzero, in which case Awake puts it
	/// into currentLevelIndex.
	/// </summary>
	public static int levelIndexToLoad = 0;
	/// <summary>
	/// Background used when the level's MapSettings ask for BackgroundType.AUTO.
	/// </summary>
	public static BackgroundType bgToInherit;


	public bool loadFromJSON = false;
	public int currentLevelIndex;
	/// <summary>
	/// Layout variant passed to the level loader; Awake replaces it with the user's variant when a
	/// user is available.
	/// </summary>
	public static string ABLevelVariant = "a";
	[NonSerialized] public static int AttemptCount = 1;
	[NonSerialized] public MapSettings mapSettings;
	public bool PegsAreInit { get; set; }
	public bool CannonIsReddy { get; set; }

	public BonusBallContainer bonusBallContainer;
	public MovesContainer movesContainer;
	public GameObject objectives;
	public int numRequiredFlowers;
	private TextMesh objectivesText;
	public TextMesh targetScoreText;
	public TextMesh movesLabel;
	/// <summary>
	/// Starts as a margin and is turned in Awake into targetScore minus that margin, e.g. 5000 -
	/// 500 = 4500.
	/// </summary>
	public int slowScoreThreshold = 500;

    /// <summary>
    /// Idle countdown shared statically; AddScore and Idle reset it to timeToIdle, and Update calls
    /// Idle when it runs out.
    /// </summary>
    public static float timer;
    /// <summary>
    /// Seconds without scoring before an idle hint; Awake lowers it to 3 on levels up to 4.
    /// </summary>
    public float timeToIdle = 12;

	
	/// <summary>
	/// Shots remaining, taken from MapSettings.MaxBalls; AddBalls raises it and
	/// GiveScoreForShotsLeft drains it to zero at the end.
	/// </summary>
	[NonSerialized] public int NumBalls;
	/// <summary>
	/// Cap on balls alive at the same time, used by CanShoot and, when it is 2, to choose the
	/// twin-ball cannon.
	/// </summary>
	[NonSerialized] public int NumBallsAliveAtOnce;
	
	
	private Objective objective;

    public int targetScore;
    public int targetScore2Stars;
	public int targetScore3Stars;
	/// <summary>
	/// Goal for customQuantifiableScore; CustomScoreRemaining and StarMania measure against it.
	/// </summary>
	public int targetQuantifiableGoal;
	public int customQuantifiableScore;
    /// <summary>
    /// Scales the score needed to fill the bonus-ball meter; ResetBonusBallMultiplier doubles it
    /// and afterPegCleanup sets it back to 1 after each shot.
    /// </summary>
    private float bonusBallTargetMultiplier = 1.0f;



	private GameObject bonusBuckets;
    private GameObject scoreAnchor;
    private GameObject progressBar;
    private GameObject activeShotsLeft;
	/// <summary>
	/// Where the bonus buckets start; Awake moves them 20 units down and Update slides them back
	/// here during the win bonus.
	/// </summary>
	private Vector3 bonusOriginalPosition;
	/// <summary>
	/// Shot count at level start, used to hold back the shots-left warning when the level simply
	/// began with that many shots.
	/// </summary>
	private int startAmountOfBalls;

    /// <summary>
    /// Empty subclasses of RandomPeg, one per special peg kind, so that each field below holds its
    /// own serialized chance settings.
    /// </summary>
    [Serializable]
    public class SpawnBallPegs : RandomPeg
    {
    }
    [Serializable]
    public class ExplosivePegs : RandomPeg
    {
    }
    [Serializable]
    public class BluePegs : RandomPeg
    {
    }
    [Serializable]
    public class YellowPegs : RandomPeg
    {
    }
    [Serializable]
    public class RubberPegs : RandomPeg
    {
    }
    [Serializable]
    public class WhipPegs : RandomPeg
    {
    }
    [Serializable]
    public class HivePegs : RandomPeg
    {
    }
    [Serializable]
    public class UnbreakablePegs : RandomPeg
    {
    }
    [Serializable]
    public class IceBlocks : RandomPeg
    {
    }
    [Serializable]
    public class BigUnbreakablePegs : RandomPeg
    {
    }

	/// <summary>
	/// Conversion settings per kind; MaybeRandomizePeg and CreateIceBlocks lower their counts and
	/// chances while the level starts, so later reads, including Serialize, see the changed values.
	/// </summary>
	public ExplosivePegs explosivePegs;
	public SpawnBallPegs spawnBallPegs;
	public BluePegs bluePegs;
	public YellowPegs yellowPegs;
	public RubberPegs rubberPegs;
	public WhipPegs whipPegs;
    public HivePegs hivePegs;
    public UnbreakablePegs unbreakablePegs;
    public IceBlocks iceBlocks;
    public UnbreakablePegs bigUnbreakablePegs;

    [NonSerialized] public List<GameBoost> UsedBoosts = new List<GameBoost>();
	/// <summary>
	/// Combo peg slots, one created in Awake; each holds the GameObject of a NormalPeg chosen by
	/// newComboPegsDelayed, or null.
	/// </summary>
	[NonSerialized] public GameObject[] comboPeg;
	[NonSerialized] public int currentScore = 0;
    /// <summary>
    /// Hits in the current shot; AddScore turns it into a combo bonus and afterPegCleanup resets it
    /// to 0.
    /// </summary>
    [NonSerialized] public int addedPegCountBonus = 0;
    [NonSerialized] public PeggleCannon mainCannon;
    /// <summary>
    /// Pegs hit and waiting to be removed; cleanupPegs kills them with staggered delays and clears
    /// the list.
    /// </summary>
    [NonSerialized] public ArrayList destroyedPegs = new ArrayList();
    [NonSerialized] public DateTime StartTime = DateTime.Now;
    private bool arcLeft;
    [NonSerialized] public Object ComboPegGFX;
    [NonSerialized] public int OutOfMovesCount = 0;
    private OutOfMovesPopup outOfMovesGUI;
    private GameObject levelDoneGUI;
    private LevelCompletePopup levelCompleteGUI;
    private GameObject noLivesPopup;
    private float bonusBallPercent = 0;
    /// <summary>
    /// Score gathered in the current shot toward the bonus-ball meter.
    /// </summary>
    private float accumulatedScore = 0;
    /// <summary>
    /// SMALLCANDY pegs collected by NutMania, to be destroyed before the acorn conversion.
    /// </summary>
    private List<GameObject> noGoldenNuts = new List<GameObject>();
    /// <summary>
    /// Number of peg objects found at start; the activation count and destroyedPercent are measured
    /// against it.
    /// </summary>
    private int totalPegs;
    private float totalDestroyedPegs = 0;
    private int activatedPegs = 0;
    /// <summary>
    /// Health of the last chosen combo peg before it was raised to 10; one shared value, restored
    /// to every old combo peg when new ones are picked.
    /// </summary>
    private int originalPegHelth;
    /// <summary>
    /// Fraction, from 0 toward 1, of the starting pegs removed so far, used to scale the combo
    /// bonus.
    /// </summary>
    [NonSerialized] public float destroyedPercent = 0;

	public ConfirmPopup confirmPurchasePopup;
    private GameObject gameCamera;
    public GameObject levelHelpGUI;
    public bool AllPegsLoaded;
    private int totalWaveScore = 0;
    /// <summary>
    /// Set when HandleBetweenShots runs so FixedUpdate does not repeat it for the same idle turn;
    /// cleared once a ball or dynamite is in play again.
    /// </summary>
    private bool doneWithBetweenShots = false;
    /// <summary>
    /// Cleared by PreventEndOfTurn to hold off end-of-turn handling and make CanShoot false.
    /// </summary>
    private bool shouldCheckEndOfTurn = true;
    private bool nutManiaActive = false;
    /// <summary>
    /// First end-of-turn check happens 2.5 seconds in, then every 0.5 seconds.
    /// </summary>
    private float checkPegsLeftTimer = 2.5f;
    /// <summary>
    /// Counts down in Update and is refilled by AddScore; when it runs out, FixedUpdate cleans up
    /// hit pegs even while balls are still alive.
    /// </summary>
    private float lastScoreTimer = 4.0f;
    public int ShotsLeftAtEnd;
    private bool isShakingObjectives = false;
    /// <summary>
    /// Set by LevelHasBatNut after it removes a combo slot, so later calls keep combo randomization
    /// going.
    /// </summary>
    private bool twoNuts = false;

	/// <summary>
	/// A shot is allowed only while end-of-turn checks are on and fewer balls are alive than the
	/// cap; with a cap of 2 and one ball in flight, a second shot is allowed.
	/// </summary>
	public bool CanShoot { get { return shouldCheckEndOfTurn && NumBallsAlive() < NumBallsAliveAtOnce; } }
	public PauseScreen PauseScreenScript { get; set; }

	// Use this for initialization
	void Awake() {
		// A nonzero static request overrides the inspector index, but only for levels loaded from
		// JSON.
		if (loadFromJSON && levelIndexToLoad != 0) currentLevelIndex = levelIndexToLoad;
        if (AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
            ABLevelVariant = AdventureFrameworkGrandWizard.Instance.user.ABVariant;
        // Everything below reads these settings, so this lookup has to come first.
        mapSettings = MapSettingsManager.Instance.GetLevelSettings(currentLevelIndex);

        // ReachScore levels and the first levels also never fill the bonus-ball meter, because
        // awardBonusBall returns early for the same cases.
        if (mapSettings.Goal == LevelGoals.ReachScore || currentLevelIndex <= 1)
        { //disable bonusballs untill tutorial is over
            if (bonusBallContainer != null) bonusBallContainer.gameObject.SetActive(false);
        }

		objective = mapSettings.Objective;
		
		HintPromptHandler.CompletedOrLeft();
		BGLoader bgLoader = gameObject.GetComponent<BGLoader>();
	    if (bgLoader != null)
	    {
	        BackgroundType bgToLoad;
	        // AUTO means use the background type stored in the static bgToInherit.
	        if (mapSettings.Background == BackgroundType.AUTO)
	            bgToLoad = bgToInherit;
	        else
	            bgToLoad = mapSettings.Background;
	        bgLoader.Init(bgToLoad);
	    
			if (MusicManager.Instance != null)
				MusicManager.Instance.PlayMusic(null, bgToLoad);
        }

		gameCamera = Camera.main.gameObject;
		ComboPegGFX = GameLibrary.GetObject("ComboPeg");
		// A single combo slot; LevelHasBatNut may shrink the array.
		comboPeg =  new GameObject[1];
	    FlowerDustManager.Instance.DetermineDustModifier(currentLevelIndex);

        TutorialPopupManager.LastPlayedLevel = currentLevelIndex;
        TutorialPopupManager.CompletedLastLevel = false;
        TutorialPopupManager.CompletedLastLevelFirstWin = false;
		
		NumBalls = mapSettings.MaxBalls;
		startAmountOfBalls = mapSettings.MaxBalls;
		NumBallsAliveAtOnce = mapSettings.MaxBallsAtOnce;
		targetScore = mapSettings.StarScore.FirstStar;
        targetScore2Stars = mapSettings.StarScore.SecondStar;
		targetScore3Stars = mapSettings.StarScore.ThirdStar;
		slowScoreThreshold = targetScore - slowScoreThreshold;
        if (targetScoreText != null)
            if ((string.Empty + targetScore).Length>4){
                string scoreText=string.Empty +targetScore;
                int size= scoreText.Length;
                char[] shortScoreChars = new char[size-2];
                for (int i=0; i < shortScoreChars.Length-1; i++){
                    shortScoreChars[i] = scoreText[i];
                }
                shortScoreChars[shortScoreChars.Length-1] = 'k';
                targetScoreText.text = new string(shortScoreChars);
            }else{
                targetScoreText.text = string.Empty + targetScore;
            }
		targetQuantifiableGoal = mapSettings.CustomQuantifiableGoal;
        MainHUD = this;
		
		// The buckets stay hidden below view until the win bonus; see Update.
		bonusBuckets = GameObject.FindGameObjectWithTag("BonusBuckets");
        if (bonusBuckets != null)
        {
            bonusOriginalPosition = bonusBuckets.transform.position;
            bonusBuckets.transform.position += Vector3.down * 20;
        }

		// Enumerating a Transform visits its direct children, and
		// GetComponentInChildren<Transform> returns the GUI object's own transform, so only direct
		// children of GUI are matched by name. Each popup found is preloaded and then hidden.
		var g = GameObject.Find("GUI");
        if (g != null)
            foreach (Transform t in g.GetComponentInChildren<Transform>())
            {
                switch (t.name)
                {
                    case "Out of moves":
                        outOfMovesGUI = t.gameObject.GetComponent<OutOfMovesPopup>();
                        outOfMovesGUI.Preload();
                        NGUITools.SetActive(outOfMovesGUI.gameObject, false);
                        break;
                    case "Level Done":
                        levelDoneGUI = t.gameObject;
                        NGUITools.SetActive(levelDoneGUI, false);
                        break;
                    case "Level Completed":
                        levelCompleteGUI = t.gameObject.GetComponent<LevelCompletePopup>();
                        levelCompleteGUI.PreloadAvatar();
                        NGUITools.SetActive(levelCompleteGUI.gameObject, false);
                        break;
                    case "NoLives":
                        noLivesPopup = t.gameObject;
                        NGUITools.SetActive(noLivesPopup, false);
                        break;
                }
            }
                
        // Early levels prompt idle hints sooner, although Idle itself skips levels below 3.
        if (currentLevelIndex <= 4) timeToIdle = 3;
        timer = timeToIdle;

	}

	/// <summary>
	/// Shuffles the array in place with the Fisher–Yates method and returns that same array: each
	/// step swaps the last unshuffled slot n-1 with a random index in [0, n), so any element can
	/// end up anywhere.
	/// </summary>
	public static T[] Shuffle<T>(T[] array)
	{
		for (var n = array.Length; n > 1; n--)
		{
			var k = UnityEngine.Random.Range(0, n);
			var temp = array[k];
			array[k] = array[n - 1];
			array[n - 1] = temp;
		}
		return array;
	}

	IEnumerator Start()
	{
		// The state stays PAUSED while pegs are prepared, which keeps HandleBetweenShots and
		// FixedUpdate idle; it becomes RUNNING at the end of this coroutine.
		GameStateContainer.currentState = GameState.PAUSED;
		Application.targetFrameRate = 60;

		PauseScreenScript = FindObjectOfType<PauseScreen>();
		if (PauseScreenScript == null) {
			var go = new GameObject();
			PauseScreenScript = go.AddComponent<PauseScreen>();
			go.name = "PauseScript";
		}
		
		// Needs an object tagged MainCannon that carries a PeggleCannon.
		mainCannon = GameObject.FindGameObjectWithTag("MainCannon").GetComponent<PeggleCannon>();
		if (loadFromJSON)
		{
            var loader = gameObject.AddComponent<LevelSerializer.LevelLoader>();
			// Waiting for the loader makes sure its pegs exist before they are searched for by tag
			// below.
			yield return loader.StartCoroutine(loader.Load(currentLevelIndex, ABLevelVariant));
		}

		TargetFramerateHelper.DetermineCurrentFramerate();
		objectives.SetActive(true);
		objectivesText = objectives.GetComponentInChildren<TextMesh>();

		if (BoostHandler.Instance != null)
			BoostHandler.Instance.HandleGameStartup();
		
		// Shuffling makes the forced and chance-based conversions land on random pegs rather than
		// in scene order.
		var pegs = Shuffle(GameObject.FindGameObjectsWithTag("Peg"));
		// Counted before conversion; each peg turned blue below adds one more required flower.
		numRequiredFlowers = NumRequiredPegsLeft();

		float spawnTime = 0;

		// totalPegs must equal the number of startSpawnPeg calls below. PegActivationComplete only
		// fires when activatedPegs reaches it exactly, so objects without an IPeg are still
		// counted.
		totalPegs = pegs.Length;
		// Each peg is tried against the kinds in a fixed order, spawn-ball first and big
		// unbreakable last, and the first kind that converts it wins; after a conversion the
		// coroutine yields one frame. Pegs without an IPeg, pegs that cannot be changed and pegs
		// no kind takes are counted unchanged.
		foreach (GameObject p in pegs)
		{
			if (p == null) continue;
			var peg = (IPeg) p.GetComponent(typeof (IPeg));
			if (peg == null)
			{
				startSpawnPeg(p, spawnTime);
				continue;
			}
			if (!peg.CanBeChanged())
			{
				startSpawnPeg(p, spawnTime);
				continue;
			}
			
			var tempPeg = MaybeRandomizePeg(spawnBallPegs, peg, "SpawnBallPeg");
			if (tempPeg != null)
			{
				startSpawnPeg(tempPeg, spawnTime);
				yield return null;
				continue;
			}
			tempPeg = MaybeRandomizePeg(explosivePegs, peg, "ExplosivePeg");
			if (tempPeg != null)
			{
				startSpawnPeg(tempPeg, spawnTime);
				// Converted explosive pegs get a destroy time of 0.1 seconds.
				var explodingPeg = (ExplodingPeg) tempPeg.GetComponent(typeof(IPeg));
				explodingPeg.destroyTime = 0.1f;  
				yield return null;
				continue;
			}
			tempPeg = MaybeRandomizePeg(bluePegs, peg, "BluePeg");
			if (tempPeg != null)
			{
				startSpawnPeg(tempPeg, spawnTime);
				numRequiredFlowers++;
			    yield return null;
				continue;
			}
            tempPeg = MaybeRandomizePeg(yellowPegs, peg, "YellowPeg");
            if (tempPeg != null)
            {
                startSpawnPeg(tempPeg, spawnTime);
                yield return null;
                continue;
            }
            tempPeg = MaybeRandomizePeg(rubberPegs, peg, "RubberPeg");
            if (tempPeg != null)
            {
                startSpawnPeg(tempPeg, spawnTime);
                yield return null;
                continue;
            }
            tempPeg = MaybeRandomizePeg(whipPegs, peg, "WhipPeg");
            if (tempPeg != null)
            {
                startSpawnPeg(tempPeg, spawnTime);
                yield return null;
                continue;
            }
            tempPeg = MaybeRandomizePeg(hivePegs, peg, "HivePeg");
            if (tempPeg != null)
            {
                startSpawnPeg(tempPeg, spawnTime);
                yield return null;
                continue;
            }
            tempPeg = MaybeRandomizePeg(unbreakablePegs, peg, "UnbreakableFlower");
            if (tempPeg != null)
            {
                startSpawnPeg(tempPeg, spawnTime);
                yield return null;
                continue;
            }
            tempPeg = MaybeRandomizePeg(bigUnbreakablePegs, peg, "BigUnbreakable");
            if (tempPeg != null)
            {
                startSpawnPeg(tempPeg, spawnTime);
                yield return null;
                continue;
            }

            startSpawnPeg(p, spawnTime);
		}

        // Ice blocks are placed after conversion, on whatever CanBeIcePeg objects exist at that
        // point.
        CreateIceBlocks();

		objective.Init();
		PegsAreInit = true;
		scoreAnchor = GameObject.Find("ScoreLabel");
        progressBar = GameObject.FindGameObjectWithTag("ProgressBar");
        
		UpdateMovesCounter();
		UpdateObjectivesText();
		Application.targetFrameRate = 60;

		// The first between-shots pass runs one second later; it picks the first combo pegs and
		// reloads the cannon.
		StartCoroutine(delayedBetweenShots(1.0f));

		if(!mapSettings.PreventObjectiveHelp)
		{
			enableHelpGUI();
		}

		SetCannonState();
		FadeManager.FadeIn(1.5f);
		GameStateContainer.currentState = GameState.RUNNING;
		CannonIsReddy = true;
	}

	/// <summary>
	/// delayMS is in milliseconds and is converted to seconds for Invoke, so 1500 waits 1.5 s. Only
	/// the immediate path sets preventGameStateChange on the popup.
	/// </summary>
	public void ShowObjectiveHelp(float delayMS)
	{
		if(delayMS <= 0)
		{
			LevelHelpPopup helpScript = levelHelpGUI.GetComponent<LevelHelpPopup>();
			helpScript.preventGameStateChange = true;
			enableHelpGUI();
		}
		else
			Invoke("enableHelpGUI", delayMS / 1000);
	}
	
	private void enableHelpGUI()
	{
		if(levelHelpGUI)
			levelHelpGUI.SetActive(true);
	}
	
	/// <summary>
	/// Forced ice pegs always get a block. The rest are offered in shuffled order, at most MaxPegs
	/// of them, each with a roll against Chance that drops by ChanceDecrease after every success,
	/// and the first failed roll ends placement. Chance 60, ChanceDecrease 20 and MaxPegs 3 give
	/// rolls at 60, 40 and 20 percent, stopping at the first miss.
	/// </summary>
	private void CreateIceBlocks()
    {
        // With no chance or a zero cap, even forced ice blocks are not created.
        if (iceBlocks.Chance <= 0 || iceBlocks.MaxPegs == 0)
        {
            return;
        }

        var pegs = FindObjectsOfType<CanBeIcePeg>();
        pegs = Shuffle(pegs);

        foreach (var p in pegs.Where(p => p.ForceIcePeg))
        {
            p.InstantiateIceBlock();
        }

        // Get the ones that aren't forced
        pegs = pegs.Where(p => !p.ForceIcePeg).ToArray();

        // Get as many ice blocks as we want, but no more than the pegs allow.
        for (int i = 0; i < Math.Min(iceBlocks.MaxPegs, pegs.Length); i++)
        {
            if (UnityEngine.Random.Range(0f, 100.0f) < iceBlocks.Chance)
            {
                // Spawn ice block and decrease chance
                pegs[i].InstantiateIceBlock();
                iceBlocks.Chance -= iceBlocks.ChanceDecrease;
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Counts one peg toward the activation total.
    /// </summary>
    void startSpawnPeg(GameObject p, float s)
    {
        PegActivated();
    }

    /// <summary>
    /// Completion fires once, on the call that makes the count equal totalPegs.
    /// </summary>
    private void PegActivated()
    {
        activatedPegs++;
        if (activatedPegs == totalPegs)
        {
            PegActivationComplete();
        }
    }

    /// <summary>
    /// Runs after every starting peg has been counted: shows any in-level tutorial and refreshes
    /// the objective text.
    /// </summary>
    private void PegActivationComplete()
    {
		TutorialPopupManager.ShowTutorialInLevel();
		UpdateObjectivesText();
        AllPegsLoaded = true;
    }
    /// <summary>
    /// Forced conversions come first and ignore Chance and MaxPegs. Otherwise a peg converts when
    /// MaxPegs is positive and a roll in [0,100) falls under Chance, after which Chance drops by
    /// ChanceDecrease and MaxPegs by one. A failed roll sets MaxPegs to 0, so after one miss that
    /// kind never converts randomly again in this level. With Chance 50, ChanceDecrease 10 and
    /// MaxPegs 2: a hit at 50, a hit at 40, then MaxPegs is 0. Returns the object from TransformTo,
    /// or null if nothing changed.
    /// </summary>
    private static GameObject MaybeRandomizePeg(RandomPeg ballPegs, IPeg peg, string resourceName)
    {
        if (ballPegs.ForcedPegs > 0)
        {
            ballPegs.ForcedPegs--;
            return peg.TransformTo(GameLibrary.GetPeg(resourceName));
        }
		if (ballPegs.MaxPegs > 0 && ballPegs.Chance > 0 && UnityEngine.Random.Range(0f, 100.0f) < ballPegs.Chance)
		{
		    ballPegs.Chance -= ballPegs.ChanceDecrease;
		    ballPegs.MaxPegs--;
			return peg.TransformTo(GameLibrary.GetPeg(resourceName));
		}
		else
		{
			ballPegs.MaxPegs = 0;
        }
		
		return null;
	}
	
	private IEnumerator delayedBetweenShots(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		HandleBetweenShots();
	}
	
	private IEnumerator delayedRandomizePeg(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		randomizeComboPeg();
	}

    /// <summary>
    /// Ends a turn, but does nothing while a ball is alive or the game is paused. It kills the
    /// queued pegs, picks new combo pegs unless a bat nut takes over, reloads the cannon and
    /// schedules afterPegCleanup for when the staggered kills are done plus half a second.
    /// </summary>
    public void HandleBetweenShots()
    {
        if (NumBallsAlive() > 0 || GameStateContainer.currentState == GameState.PAUSED) return;

        var duration = cleanupPegs();

        if (!LevelHasBatNut())
        {
            randomizeComboPeg();
        }
        EffectHelper.InbetweenShots();
        doneWithBetweenShots = true;
        mainCannon.ReloadCannon();

        StartCoroutine(afterPegCleanup(duration + 0.5f));
    }

    /// <summary>
    /// Levels 1 and 2 get no combo pegs. Candidates are non-required NORMAL and STAR pegs; when the
    /// level limits nuts to changeable pegs but none are left, any such peg is accepted. Old combo
    /// pegs lose their halo and get originalPegHelth back before new ones are picked.
    /// </summary>
    private void randomizeComboPeg()
    {
		if(currentLevelIndex == 1 || currentLevelIndex == 2) return;
		
		var types = new[] {PegType.NORMAL, PegType.STAR};
		
		var pegs = GetPegsOfType(types, SpawnOnCanBeChanged());
		if (pegs.Length == 0 && SpawnOnCanBeChanged()) pegs = GetPegsOfType(types, false);
		if (pegs.Length <= 0) return;

		for(int i = 0; i < comboPeg.Length; i++) {
			if (comboPeg[i] != null) {				
				var p = (IPeg) comboPeg[i].GetComponent(typeof (IPeg));
				var normalPeg = p as NormalPeg;
				// Slots whose object is not a NormalPeg are left as they are.
				if (normalPeg == null) continue;
				
				normalPeg.ToggleHalo(false);
                normalPeg.health = originalPegHelth;
				comboPeg[i] = null;
			}
		}
		StartCoroutine(newComboPegsDelayed(pegs));
	}	
    
	
	/// <summary>
	/// After 0.05 s, gives up if any slot is already filled, which stops a second overlapping call
	/// from picking again. Each slot draws random candidates until it gets a live NormalPeg not
	/// used yet; a bad draw repeats the same slot through i--, and after 10 bad draws in total the
	/// remaining slots stay empty.
	/// </summary>
	private IEnumerator newComboPegsDelayed(IPeg[] pegs){
		yield return new WaitForSeconds(0.05f);
		foreach (var p in comboPeg) if (p != null) yield break;
		
		int maxTries = 10;
		var inUse = new List<NormalPeg>();

	    for (int i = 0; i < comboPeg.Length; i++)
	    {
            if(maxTries<=0) break;
			var rng = UnityEngine.Random.Range(0, pegs.Length);
 			var tmpPeg = pegs[rng] as NormalPeg;
            
	        if (tmpPeg == null || inUse.Contains(tmpPeg) || tmpPeg.isDestroyed) {
                maxTries--;
                i--;
				continue;
			} 
            
            inUse.Add(tmpPeg);
			// Only the last chosen peg's health is kept, and every old combo peg is later set back
			// to it.
			originalPegHelth=tmpPeg.health;
            // A combo peg gets health 10 and a halo as its marker.
            tmpPeg.health=10;
			comboPeg[i] = tmpPeg.gameObject;

            tmpPeg.ToggleHalo(true);

		}
	}

	private bool SpawnOnCanBeChanged()
	{
		return mapSettings.NutsOnCBC;
	}

	/// <summary>
	/// Starts a delayed kill for each queued peg that still has a GameObject, with the gap
	/// shrinking by 0.001 s per peg inside [0.03, 0.25]: three pegs get delays 0, 0.099 and 0.196.
	/// It returns the number of started kills times the final gap, here 3 × 0.097 = 0.291 s, which
	/// callers wait on. The full list count, skipped entries included, is added to
	/// totalDestroyedPegs before the list is cleared.
	/// </summary>
	private float cleanupPegs()
	{
		var i = 0;
		var curTime = 0.1f;
		foreach (IPeg p in destroyedPegs){
			if (p.GetGameObject() == null) continue;
			base.StartCoroutine(destroyPeg(p, i++ * curTime));
			curTime = Mathf.Clamp(curTime - 0.001f, 0.03f, 0.25f);
		}
		totalDestroyedPegs += destroyedPegs.Count;
		// Float division, so 30 of 120 pegs gives 0.25.
		destroyedPercent = totalDestroyedPegs / totalPegs;
		destroyedPegs.Clear();
		return i * curTime;
	}
	
	/// <summary>
	/// Each kill refreshes the objective counter and plays the disappear sound.
	/// </summary>
	private IEnumerator destroyPeg(IPeg p, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		p.KillPeg();
	    UpdateObjectivesText();
        AudioManager.Instance.PlaySound("Flower Disappear");
	}

    /// <summary>
    /// Runs after a turn's cleanup: shows a hits-and-points summary when the shot hit more than one
    /// peg and earned combo points, waits again, warns about the last three shots, resets the
    /// per-shot counters, checks for a win and finally either spawns fresh flowers or starts the
    /// loss path.
    /// </summary>
    private IEnumerator afterPegCleanup(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		if (totalWaveScore > 0 && addedPegCountBonus > 1)
		{
			GameObject rotatingText = (GameObject) Instantiate(GameLibrary.GetObject("RotatingText"), new Vector3(0, 10, 50), Quaternion.identity);
            rotatingText.renderer.material.color = Color.white;
			RotatingText txt = rotatingText.GetComponent<RotatingText>();
			txt.rotateAround = Vector3.zero;
			txt.startSize = 0.25f;
			txt.endSize = 1.5f;
			txt.lifeTime = 1.75f;
			txt.delta = Vector3.zero;
			txt.SetText(addedPegCountBonus + " hits\n" + totalWaveScore + " points");
		}
        // The second wait is the cleanup time plus another 0.5 s, so with waitTime 1 the whole
        // coroutine waits 2.5 s before going on.
        yield return new WaitForSeconds(waitTime + 0.5f);

        // No shots-left warning is shown while the fire button is held.
        var isUserAimingCannon = Input.GetButton("Fire1");

		if (GameStateContainer.currentState != GameState.WIN_BONUS_MODE && !isUserAimingCannon)
		{
            // Levels 0 to 4 get no warning, while negative indexes do. The warning is also skipped
            // when the level began with exactly that many shots.
            if (currentLevelIndex < 0 || currentLevelIndex > 4)
            {
                if (NumBalls == 3 && startAmountOfBalls != 3)
                {
                    activeShotsLeft = (GameObject)Instantiate(
                        GameLibrary.GetObject("ThreeShotsLeft"), new Vector3(8.35f, 18.4f, 40), Quaternion.identity);
                }
                else if (NumBalls == 2 && startAmountOfBalls != 2)
                {
                    activeShotsLeft = (GameObject)Instantiate(
                        GameLibrary.GetObject("TwoShotsLeft"), new Vector3(8.35f, 18.4f, 40), Quaternion.identity);
                }
                else if (NumBalls == 1 && startAmountOfBalls != 1)
                {
                    activeShotsLeft = (GameObject)Instantiate(
                        GameLibrary.GetObject("OneShotLeft"), new Vector3(8.35f, 18.4f, 40), Quaternion.identity);
                }
            }
		}
		
		// Per-shot values start fresh here, including the bonus-ball meter and its multiplier.
		totalWaveScore = 0;
		addedPegCountBonus = 0;
		bonusBallPercent = 0;
		bonusBallContainer.SetPercentage(0);
		accumulatedScore = 0;
		bonusBallTargetMultiplier = 1;
		
		CheckWinConditions();

		// For objectives that refill the board, no shots left starts the loss path; otherwise ten
		// flowers per remaining shot are spawned, e.g. 30 for 3 shots, and new combo pegs are
		// picked after NumBalls × 0.05 + 0.1 seconds, 0.25 s for 3 shots.
		if (objective.ShouldSpawnRandomFlowers() && GameStateContainer.currentState != GameState.WIN && GameStateContainer.currentState != GameState.WIN_BONUS_MODE)
		{
			if (NumBalls <= 0)
				PrepareToLose();
			else
			{
				spawnRandomFlowers(NumBalls * 10);
				if (!LevelHasBatNut()) 
                    StartCoroutine(delayedRandomizePeg(NumBalls * 0.05f + 0.1f));
			}
		}else if (NumBalls <= 0 && NumBallsAlive() <= 0 && GameStateContainer.currentState != GameState.WIN && GameStateContainer.currentState != GameState.WIN_BONUS_MODE)
		{
			// Other objectives get here only when no shots are left, no ball is alive and no win
			// is underway.
			PrepareToLose();
		}
	}

	/// <summary>
	/// Item-collection levels let rolling golden nuts finish before deciding the loss.
	/// </summary>
	private void PrepareToLose()
	{
		if (mapSettings.Goal == LevelGoals.CollectItems)
		{
			StartCoroutine(CheckForMovingGoldenNuts());
		}
		else
		{
			Lose();
		}
	}

	private void Lose()
	{
		GameStateContainer.currentState = GameState.LOSE;

		var timeSpan = DateTime.Now - MainHUD.StartTime;
		// Percent of the one-star score reached, e.g. 3000 of 4000 gives 75.
		float objectivePercent = ((float)currentScore / (float)targetScore) * 100;
		HintPromptHandler.LevelFailed((float)timeSpan.TotalSeconds, objectivePercent, mapSettings.Goal, objective.PercentOfObjectiveReached, UsedBoosts);

		outOfMovesGUI.Open();
	}
	
	/// <summary>
	/// Marks every golden nut as in end game, then every 0.2 s checks for a win while any nut is
	/// still moving and not stuck. It gives up after about 4 seconds, since each pass takes 0.2 s
	/// plus the frame time off the budget. A win during or after the wait starts the end bonus;
	/// otherwise the level is lost, at once if there are no golden nuts.
	/// </summary>
	private IEnumerator CheckForMovingGoldenNuts()
	{
		float timer = 4.0f;
		var goldenNuts = FindObjectsOfType<GoldenNutPeg>();

		if (goldenNuts.Length == 0)
		{
			Lose();
			yield break;
		}
		
		foreach (var nut in goldenNuts) nut.EndGame = true;

		while (NutInMovement(goldenNuts) && timer > 0.0f)
		{
            if (objective.CheckWinConditions())
            {
                StartEndBonus();
                yield break;
            }
			timer -= Time.deltaTime + 0.2f;
			yield return new WaitForSeconds(0.2f);
			// Searched again because nuts can be destroyed while waiting.
			goldenNuts = FindObjectsOfType<GoldenNutPeg>();
		}
		// Another path may already have won.
		if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE || GameStateContainer.currentState == GameState.WIN)
			yield break;
		if (objective.CheckWinConditions())
		{
			StartEndBonus();
			yield break;
		}
		Lose();
	}
	
	private bool NutInMovement(GoldenNutPeg[] goldenNUts)
	{
		foreach (var nut in goldenNUts) if (nut != null && nut.IsMoving && !nut.IsStuck) return true;
		return false;
	}

	/// <summary>
	/// Pairs with AllowEndOfTurn; while prevented, FixedUpdate does not end the turn and CanShoot
	/// is false.
	/// </summary>
	public void PreventEndOfTurn()
	{
		shouldCheckEndOfTurn = false;
	}

	public void AllowEndOfTurn()
	{
		shouldCheckEndOfTurn = true;
	}

    /// <summary>
    /// Checks on a 0.5 s timer in physics time. When end-of-turn checks are on and no ball or
    /// dynamite remains, the slow-motion special states go back to RUNNING and HandleBetweenShots
    /// runs once. When play resumes, the flag is cleared for the next turn. Otherwise, when no
    /// score has come in before lastScoreTimer runs out, hit pegs are cleaned up mid-turn and the
    /// timer is set to 3 s, or 0.25 s in the win bonus.
    /// </summary>
    void FixedUpdate()
    {
		if (GameStateContainer.currentState == GameState.PAUSED) return;
        checkPegsLeftTimer -= Time.fixedDeltaTime;
        if (checkPegsLeftTimer <= 0)
        {
            checkPegsLeftTimer = 0.5f;
            if (shouldCheckEndOfTurn && NumBallsAlive() <= 0 && NoDynamitesInPlay())
            {
				if (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL
					|| GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL)
				{
					GameStateContainer.currentState = GameState.RUNNING;
				}
                if (!doneWithBetweenShots)
                {
                    HandleBetweenShots();
                }
            }
            else if (doneWithBetweenShots)
            {
                doneWithBetweenShots = false;
            }
			else if (lastScoreTimer <= 0 )
			{
				cleanupPegs();
				if(GameStateContainer.currentState == GameState.WIN_BONUS_MODE)
					lastScoreTimer = 0.25f;
				else
					lastScoreTimer = 3f;
            }
        }
    }

	/// <summary>
	/// True when no object tagged Dynamite exists, because Unity's bool conversion of a missing
	/// object is false.
	/// </summary>
	private bool NoDynamitesInPlay(){
		return !GameObject.FindGameObjectWithTag("Dynamite");
	}

	/// <summary>
	/// Reaching the one-star score starts the GUI score effect each time this runs, and a win by
	/// the objective starts the end bonus. Nothing happens once the win bonus has begun.
	/// </summary>
	private void CheckWinConditions()
	{
		if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE) return;
		
		if (currentScore >= targetScore)
		{
		    StartCoroutine(GUIController.CurrentGUI.ScoreReached());
		}
		
		if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE || GameStateContainer.currentState == GameState.WIN)
			return;


        // The first check on a day with FirstDawnOfTheDay set stores tomorrow's date under
        // NextDawnTime and clears the flag.
        if (FlowerDustManager.Instance.FirstDawnOfTheDay)
        {
            UserPrefs.SetString("NextDawnTime", System.DateTime.Today.AddDays(1).ToString());
            
            FlowerDustManager.Instance.FirstDawnOfTheDay = false;
        }

		if(objective.CheckWinConditions())
		{
			StartEndBonus();
		}
	}

	/// <summary>
	/// Switching to WIN_BONUS_MODE first makes scoring bonuses, ball awards and slow motion ignore
	/// later events. An EndBonus value other than the three handled throws.
	/// </summary>
	private void StartEndBonus()
	{
		GameStateContainer.currentState = GameState.WIN_BONUS_MODE;
		HintPromptHandler.CompletedOrLeft();
		
		switch (objective.EndBonus)
		{
		case EndBonus.Nothing:
			StartCoroutine(NoMania());
			break;
		case EndBonus.NutMania:
			StartCoroutine(NutMania());
			break;
		case EndBonus.StarMania:
			StartCoroutine(StarMania());
			break;
		default: throw new ArgumentOutOfRangeException();
		}
	}
	
	/// <summary>
	/// Records the unused shots, turns them into points and breaks the ice. It then turns every
	/// remaining peg, lowest first, into a golden acorn, releases the acorns highest first with
	/// shrinking gaps and waits up to 10 seconds for all of them to be gone before completing the
	/// level. While it runs, Update speeds up time.
	/// </summary>
	public IEnumerator NutMania()
	{
		nutManiaActive = true;
		// Read before GiveScoreForShotsLeft drains NumBalls to zero.
		ShotsLeftAtEnd = NumBalls;

		yield return StartCoroutine(StartBonusEnd());
		yield return StartCoroutine(GiveScoreForShotsLeft());
		yield return StartCoroutine(RemoveIceBlock());

		var allRemainingPegs = new SortedDictionary<float, GameObject>();
		var pegs = GameObject.FindGameObjectsWithTag("Peg");
		
		foreach (var go in pegs)
		{
			var p = go.GetComponent<PegBase>();
			if (p != null && p.pegType == PegType.SMALLCANDY)
			{
				noGoldenNuts.Add(go);
				continue;
			}
			
			// SortedDictionary keys must be unique, so a peg at an existing height is nudged up by
			// 0.0001 until its key is free.
			var key = go.transform.position.y;
			while (allRemainingPegs.ContainsKey(key)) key += 0.0001f;
			allRemainingPegs.Add(key, go);
		}

		if (noGoldenNuts.Count != 0)
		{
			yield return StartCoroutine(GiveScoreForNoGoldenNutsPegs());
		}

		// With nothing left to convert, the level completes after 1.2 s.
		if (allRemainingPegs.Count == 0)
		{
			yield return new WaitForSeconds(1.2f);
			nutManiaActive = false;
			levelCompleted();
			yield break;
		}
		yield return new WaitForSeconds(0.6f);

		Instantiate(GameLibrary.GetObject("NutMania"),
			Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 25)),
			Quaternion.identity);
		
		yield return new WaitForSeconds(1.9f);

		List<GoldenAcorn> goldenAcorns = new List<GoldenAcorn>(allRemainingPegs.Values.Count);
		var interval = 0.05f;
		var pitch = 0f;

		foreach (var go in allRemainingPegs.Values)
		{
			if (go == null) continue;
			
			var acorn = (GameObject) Instantiate(GameLibrary.GetObject("GoldenAcorn"), go.transform.position, go.transform.rotation);
			goldenAcorns.Add(acorn.GetComponent<GoldenAcorn>());

			var pb = go.GetComponent<PegBase>();
			// The peg is marked destroyed before its object is removed.
			if (pb) pb.SetIsDestroyed();
			
			acorn.transform.parent = go.transform.parent;
			
			AudioManager.Instance.PlaySoundPitched("Flower Disappear", 0.8f + pitch);

            // Pitch climbs by 0.05 per acorn and stops rising once it reaches 0.8, so the played
            // pitch tops out near 1.6.
            if (pitch < 0.8) pitch += 0.05f;

            Destroy(go);
			yield return new WaitForSeconds(interval);
		}

		yield return new WaitForSeconds(1.2f);

		interval = 0.6f;
		
		// Only acorns that are still kinematic are started. The gaps run 0.6, 0.42, 0.294, 0.206,
		// 0.144, 0.101 and then stay at the 0.1 floor.
		for (int i = goldenAcorns.Count -1; i >= 0; i--)
		{
			if (goldenAcorns[i] == null || !goldenAcorns[i].rigidbody.isKinematic) continue;
			goldenAcorns[i].Init(true);
			yield return new WaitForSeconds(interval);
			interval = Mathf.Clamp(interval * 0.7f, 0.1f, 1f);
		}
		
		var startTime = Time.time;
		// Checked every 0.5 s; the loop ends when every acorn reference reads as destroyed, or
		// after 10 s.
		while (Time.time - startTime < 10f)
		{
			yield return new WaitForSeconds(0.5f);
			var allAcornsDead = true;

			foreach (var acorn in goldenAcorns)
			{
				if (acorn == null) continue;
				allAcornsDead = false;
				break;
			}

			if (allAcornsDead)
			{
				break;
			}
		}
		
		yield return new WaitForSeconds(2.3f);
		
		nutManiaActive = false;
		levelCompleted();
	}
	
	/// <summary>
	/// After the common start, shrinks every peg in turn, then pays out each point of
	/// customQuantifiableScore above targetQuantifiableGoal as a falling star. For each star the
	/// counter drops by one, the objective bar shakes, and the star flies down and right for about
	/// 2 s before DestroyStar adds 1000 points. A surplus of 5 gives five stars 0.3 s apart, and a
	/// surplus of zero or less gives none.
	/// </summary>
	private IEnumerator StarMania()
	{
		yield return StartCoroutine(StartBonusEnd());
		
		foreach (var go in GameObject.FindGameObjectsWithTag("Peg"))
		{
			if (!go) continue;
		
			StartCoroutine(ImplodePeg(go));
			yield return new WaitForSeconds(0.1f);
		}
		
		yield return new WaitForSeconds(1);

		// Stars start above the top-left corner of the view, spread at random from -10 to +40
		// along x.
		var basePosition = Camera.main.ViewportToWorldPoint(new Vector3(0, 1, 110));
		basePosition += new Vector3(-10, 10, 0);
		
		var amount = customQuantifiableScore - targetQuantifiableGoal;
		for (int i = 0; i < amount; i++)
		{
			customQuantifiableScore--;
			UpdateObjectivesText();
			StartCoroutine(ShakeObjectivesBar());
			
            var star = (GameObject)Instantiate(GameLibrary.GetObject("LevelCompleteStar"),
              basePosition + new Vector3(UnityEngine.Random.Range(-10f, 40f), 0, 0),
              Quaternion.identity);

            var duration = UnityEngine.Random.Range(1.9f, 2.1f);
            TweenPosition.Begin(star, duration,
              star.transform.position + new Vector3(0.5f, -0.5f, 0) * UnityEngine.Random.Range(100f, 120f));

			StartCoroutine(DestroyStar(star, duration));
			yield return new WaitForSeconds(0.3f);
		}
		
		yield return new WaitForSeconds(3.5f);
		levelCompleted();
	}
	
	
	/// <summary>
	/// Completes right after the common start, with no extra bonus.
	/// </summary>
	private IEnumerator NoMania()
	{
		yield return StartCoroutine(StartBonusEnd());
		levelCompleted();
	}
	
	
	/// <summary>
	/// Shared start of every end bonus: switches the music, removes the lucky pot, flings the balls
	/// away, shows the level-done GUI until it closes and then eases the time scale toward 1.2.
	/// </summary>
	private IEnumerator StartBonusEnd()
	{
        MusicManager.Instance.ToggleBonus(true);
		var g = GameObject.FindGameObjectWithTag("LuckyPot");
		if (g != null) Destroy(g);		
		
		StartCoroutine(DestroyBalls(0.5f));
		yield return StartCoroutine(LevelDoneBaseEnumerator());
		yield return StartCoroutine(LerpTimeScale(1.2f, 0.3f));
	}
	
	
	/// <summary>
	/// Destroys each collected SMALLCANDY object that has a SmallCandyPeg, 0.1 s apart.
	/// </summary>
	IEnumerator GiveScoreForNoGoldenNutsPegs(){
		foreach (var item in noGoldenNuts)
        {
            if (item.GetComponent<SmallCandyPeg>())
                item.GetComponent<SmallCandyPeg>().Destroy();
			yield return new WaitForSeconds(0.1f);
		}
	}

    /// <summary>
    /// Breaks every object tagged PegEffect, each of which is expected to carry a PegIceBlock, then
    /// waits 0.3 s.
    /// </summary>
    private IEnumerator RemoveIceBlock()
    {
        var icePegs = GameObject.FindGameObjectsWithTag("PegEffect");
        if (icePegs.Length == 0)
        {
            yield break;
        }

        foreach (var go in icePegs)
        {
            go.GetComponent<PegIceBlock>().DestroyIcePeg();
        }
        yield return new WaitForSeconds(0.3f);
    }

    /// <summary>
    /// One physics step after starting, frees each ball's constraints and sends it toward the
    /// camera: its velocity gains the camera direction times three times its speed, at least 0.5,
    /// and is then halved.
    /// </summary>
    private IEnumerator DestroyBalls(float initialDelay)
    {
        yield return new WaitForFixedUpdate();
		foreach (var b in FindObjectsOfType<Ball>())
		{
			b.rigidbody.constraints = RigidbodyConstraints.None;
			var magnitude = b.rigidbody.velocity.magnitude;
			if (magnitude < 0.5) magnitude = 0.5f;
			b.rigidbody.velocity += (Camera.main.transform.position - b.transform.position).normalized * magnitude * 3;
			b.rigidbody.velocity *= 0.5f;
		}
        yield break;
    }

	/// <summary>
	/// Slows time to 0.3 while the level-done GUI is up, so the cleanup wait runs in slowed time.
	/// It then waits one frame at a time until the GUI object is no longer active in the hierarchy.
	/// </summary>
	private IEnumerator LevelDoneBaseEnumerator()
	{
		Time.timeScale = 0.3f;
		movesContainer.LevelCompleteHappy();

		if (outOfMovesGUI.gameObject.activeSelf)
			NGUITools.SetActive(outOfMovesGUI.gameObject, false);
		
		NGUITools.SetActive(levelDoneGUI, true);
		yield return new WaitForSeconds(cleanupPegs());

		while (levelDoneGUI.activeInHierarchy)
		{
		    yield return null;
        }
	}
	
	/// <summary>
	/// Turns each unused shot into 100 points with flying copies of the moves label. The first copy
	/// is the tally; each later copy flies to it and rewrites it with the running total, so 3 shots
	/// show 100, 200, 300. The tally then grows, tilts and turns yellow before shrinking toward the
	/// top-left corner, and the total is added with no floating text and no combo bonus. Nothing is
	/// paid if no shots remain or the label has no camera above it.
	/// </summary>
	private IEnumerator GiveScoreForShotsLeft()
	{
		if (NumBalls < 1) yield break;
		
		var cam = movesLabel.gameObject.GetComponentInParents<Camera>();
		if (cam == null) yield break;
		
		var toPos = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.65f, movesLabel.transform.position.z));
		var toScale = movesLabel.transform.localScale * 1.6f;
		
		var tm = ((GameObject) Instantiate(movesLabel.gameObject)).GetComponent<TextMesh>();
		tm.transform.parent = movesLabel.transform.parent;
		tm.transform.position = movesLabel.transform.position;
		tm.transform.localScale = movesLabel.transform.localScale;
		tm.transform.localRotation = movesLabel.transform.localRotation;
		var score = 100;
		tm.text = string.Empty + score;

		StartCoroutine(LerpScore(tm.gameObject, toPos, toScale, 0.35f, 50));
		// Each paid shot is taken from NumBalls, and the label shows what is left.
		movesLabel.text = string.Empty + --NumBalls;

		while (NumBalls > 0)
		{
			yield return new WaitForSeconds(0.25f);
            score += 100;

			var tm2 = ((GameObject) Instantiate(movesLabel.gameObject)).GetComponent<TextMesh>();
			tm2.text = string.Empty + 100;
			
			tm2.transform.parent = movesLabel.transform.parent;
			tm2.transform.position = movesLabel.transform.position;
			tm2.transform.localScale = movesLabel.transform.localScale;
			tm2.transform.localRotation = movesLabel.transform.localRotation;
			StartCoroutine(LerpScore(tm2.gameObject, toPos, toScale, 0.35f, score, tm));

			movesLabel.text = string.Empty + --NumBalls;
		}

		yield return new WaitForSeconds(0.5f);
		var timer = 0f;
		while (timer < 1)
		{
			timer += Time.deltaTime*1.5f;
			yield return null;
			tm.transform.localScale = Vector3.Lerp(tm.transform.localScale, toScale * 1.5f, timer);
			tm.transform.localEulerAngles = Vector3.Lerp(tm.transform.localEulerAngles, movesLabel.transform.localEulerAngles + Vector3.forward * 20, timer);
			tm.color = Color.Lerp(tm.color, Color.yellow, timer);
		}

		toPos = cam.ViewportToWorldPoint(new Vector3(0, 1, movesLabel.transform.position.z));
		timer = 0;
		while (timer < 0.3)
		{
			timer += Time.deltaTime*1;
			tm.transform.localScale = Vector3.Lerp(tm.transform.localScale, Vector3.zero, timer);
			tm.transform.position = Vector3.Lerp(tm.transform.position, toPos, timer);
			yield return null;
		}
		tm.transform.localScale = Vector3.zero;

		AddScore(score);
	}
	
	/// <summary>
	/// Moves the object from its start, shifted half a unit along -z, to toPos over about time
	/// seconds while its scale eases toward toScale. When a tally is given, the tally text is set
	/// to score and the moving copy is destroyed; the first copy has no tally and stays.
	/// </summary>
	private IEnumerator LerpScore(GameObject go, Vector3 toPos, Vector3 toScale, float time, int score, TextMesh baseTextMesh = null)
	{
		float timer = 0;
		var basePos = go.transform.position + -Vector3.forward * 0.5f;
		
		while (timer < 1)
		{
			timer += Time.deltaTime/time;
			go.transform.position = Vector3.Lerp(basePos, toPos, timer);
			go.transform.localScale = Vector3.Lerp(go.transform.localScale, toScale, timer);
			yield return null;
		}

		if (baseTextMesh != null)
		{
			baseTextMesh.text = string.Empty + score;
			Destroy(go);
		}
	}
	
	/// <summary>
	/// Stops the peg's particles, enlarges it by 15%, then shrinks it toward zero with a step that
	/// speeds up as progress grows, (1 + 2t) times half the frame time. The object itself is not
	/// destroyed here.
	/// </summary>
	private IEnumerator ImplodePeg(GameObject go)
	{
		foreach (var p in go.GetComponentsInChildren<ParticleSystem>()) p.Stop();

		var timer = 0f;
		go.transform.localScale *= 1.15f;
		while (timer < 1f)
		{
			timer += Time.deltaTime * 0.5f * (1 + timer * 2);
			go.transform.localScale = Vector3.Lerp(go.transform.localScale, Vector3.zero, timer);
			yield return null;
		}
	}

    /// <summary>
    /// After the flight time, spawns one of two firework effects at random, adds 1000 points with
    /// floating text and combo bonus at the star's position, and removes the star.
    /// </summary>
    private IEnumerator DestroyStar(GameObject go, float delay) {
        yield return new WaitForSeconds(delay);
        Fireworks f;
        if (UnityEngine.Random.value > 0.5) {
            f = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("FireWorksFX"),
               go.transform.position, Quaternion.identity, true).GetComponent<Fireworks>();
        } else {
            f = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("FireWorks2FX"),
               go.transform.position, Quaternion.identity, true).GetComponent<Fireworks>();
        }
        f.SetStartColor();
        AddScore(1000, go.transform.position);
		AudioManager.Instance.PlaySound("Firework End", Vector3.zero, 0.25f);

        Destroy(go);
	}

    

    /// <summary>
    /// Skips if a shake is already running. Jitters the bar within 0.01 units for about 0.2 s of
    /// game time, stopping early when paused, and then puts it back at its start position.
    /// </summary>
    private IEnumerator ShakeObjectivesBar()
    {
	    if (isShakingObjectives) yield break;
	    isShakingObjectives = true;
        var basePos = objectives.transform.position;
        var timer = 0f;
        while (timer < 1.0f && !PauseScreenScript.IsPaused)
        {
            objectives.transform.position = basePos + UnityEngine.Random.insideUnitSphere*0.01f;
            yield return null;
            timer += Time.deltaTime * 5;
        }
        objectives.transform.position = basePos;
	    isShakingObjectives = false;
	    
    }
    
	/// <summary>
	/// Each frame moves Time.timeScale part of the way toward targetScale by the growing fraction
	/// timer, which advances by deltaTime × timeScale / time until it reaches 1.
	/// </summary>
	private IEnumerator LerpTimeScale(float targetScale, float time)
	{
		var timer = 0f;
		while (timer < 1f)
		{
			yield return null;
			Time.timeScale = Mathf.Lerp(Time.timeScale, targetScale, timer);
			timer += Time.deltaTime * Time.timeScale / time;
		}
	}
	
	
	/// <summary>
	/// Staggers num spawns 0.05 s apart starting at 0.5 s, so 30 flowers start between 0.5 and 1.95
	/// s.
	/// </summary>
	private void spawnRandomFlowers(int num){
		float start = 0.5f;	
		for(int i=0; i <num;i++){
			StartCoroutine(spawnFlower(start));
			start += 0.05f;
		}			
	}

    /// <summary>
    /// Tries up to 100 random points with x in -20..20, y in -5..15 and z 49, and places a peg at
    /// the first point that has no collider within radius 3 other than those tagged NoHit; if every
    /// try collides, nothing spawns.
    /// </summary>
    IEnumerator spawnFlower(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        Vector2 xBounds = new Vector2(-20, 20);
        Vector2 yBounds = new Vector2(-5, 15);
        int maxtries = 100;
        for (int i = 0; i < maxtries; i++)
        {
            var pos = new Vector3(
                UnityEngine.Random.Range(xBounds.x, xBounds.y),
                UnityEngine.Random.Range(yBounds.x, yBounds.y),
                49);
            var shouldSpawn = true;
            foreach (Collider col in Physics.OverlapSphere(pos, 3))
            {
                if (col.tag == "NoHit") continue;
                shouldSpawn = false;
                break;
            }
            if (shouldSpawn)
            {
                Instantiate(GameLibrary.GetObject("Peg"), pos, Quaternion.identity);
                break;
            }
        }
    }

	/// <summary>
	/// No slow motion during the win bonus; otherwise the objective decides.
	/// </summary>
	public bool ShouldRunSlowmo(Ball b, IPeg peg)
	{
	    if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE) return false;
		return objective.ShouldRunSlowmo(b, peg);
	}

	/// <summary>
	/// Asks the objective whether to enter RUNNING_CHECKFORSLOWMO, but not once the level is won.
	/// </summary>
	public void CheckSlowmoConditions()
	{
		if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE || GameStateContainer.currentState == GameState.WIN) return;
		
		if(objective.CheckSlowmoConditions())
		{
			GameStateContainer.currentState = GameState.RUNNING_CHECKFORSLOWMO;
		}
	}
    
	/// <summary>
	/// Handles the time speed-up during NutMania, the bucket slide, the idle timer and dismissal of
	/// the shots-left warning.
	/// </summary>
	void Update()
	{
		// During NutMania outside the bonus scene, once no ball remains time runs at 2.5 on levels
		// 0 to 3 and at 1.5 elsewhere, and holding fire raises it to 3.5. fixedDeltaTime is scaled
		// with it, so physics keeps stepping 50 times per real second.
		if (nutManiaActive && Application.loadedLevelName != "bonus_scene")
		{
			if (Time.timeScale < 1.5f && FindObjectOfType<Ball>() == null)
			{
				if (currentLevelIndex >= 0 && currentLevelIndex <= 3)
				{
					Time.timeScale = 2.5f;
				}
				else
				{
					Time.timeScale = 1.5f;
				}
				Time.fixedDeltaTime = 0.02f*Time.timeScale;
			}
			if (Input.GetButton("Fire1") && Time.timeScale < 3.5f)
			{
				Time.timeScale = 3.5f;
				Time.fixedDeltaTime = 0.02f*Time.timeScale;
			}
		}

		lastScoreTimer -=Time.deltaTime;
		// SmoothDamp with a fresh zero velocity and 0.01 s smoothing moves the buckets almost all
		// the way each frame, capped at 1500 units per second.
		if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE && bonusBuckets != null)
		{
			var vel = Vector3.zero;
			var pos = Vector3.SmoothDamp(bonusBuckets.transform.position, bonusOriginalPosition, ref vel, 0.01f, 1500.0f, Time.deltaTime);
			bonusBuckets.transform.position = pos;
		}
        
        // Tutorials keep the idle timer full.
        if (GameStateContainer.currentState == GameState.TUTORIAL_RUNNING) timer = timeToIdle;
        
        if (timer > 0f)
            timer -= Time.deltaTime;
        else
            Idle();
        
        // Releasing fire shrinks the shots-left warning over 0.2 s and then calls ManualDestroy on
        // it.
        if (activeShotsLeft != null && Input.GetButtonUp("Fire1"))
        {
            var tween = TweenScale.Begin(activeShotsLeft, 0.2f, Vector3.zero);
            tween.eventReceiver = activeShotsLeft;
            tween.callWhenFinished = "ManualDestroy";
			activeShotsLeft = null;
        }
	}

	
	/// <summary>
	/// Counts objects tagged Ball with a full scene search on every call.
	/// </summary>
	public static int NumBallsAlive()
	{
		return GameObject.FindGameObjectsWithTag("Ball").Length;
	}

	public static int NumPegsLeft()
	{
		return GameObject.FindGameObjectsWithTag("Peg").Length;
	}

	/// <summary>
	/// Pegs that have an IPeg and are not already scheduled for kill.
	/// </summary>
	public static IPeg[] RemainingPegs()
	{
		var gos = GameObject.FindGameObjectsWithTag("Peg");
		var pegs = new List<IPeg>();
		foreach (var go in gos)
		{
			var p = (IPeg) go.GetComponent(typeof (IPeg));
			if (p == null) continue;
			if (p.ScheduledForKill()) continue;
			pegs.Add(p);
		}
		return pegs.ToArray();
	}

	/// <summary>
	/// Counts pegs that are still required and not scheduled for kill; Start uses it for
	/// numRequiredFlowers.
	/// </summary>
	public static int NumRequiredPegsLeft()
	{
		var gos = GameObject.FindGameObjectsWithTag("Peg");
		var numPegs = 0;
		foreach (var go in gos)
		{
			var p = (IPeg) go.GetComponent(typeof (IPeg));
			if (p == null) continue;
			if (p.IsRequired() && !p.ScheduledForKill())
				numPegs++;
		}
		return numPegs;
	}

	/// <summary>
	/// Looks up an ICollectible on the GameObject of every MonoBehaviour in the scene and counts
	/// those not yet collected.
	/// </summary>
	public static int NumRequiredCollectibleItemsLeft()
	{
	    var objectives = FindObjectsOfType<MonoBehaviour>().Select(mb => (ICollectible)mb.GetComponent(typeof(ICollectible))).Where(c => c!=null);
		var requiredItems = 0;
	    foreach (var o in objectives)
	    {
	        if (!o.IsCollected)
	            requiredItems++;
	    }
	    
		return requiredItems;
	}

	public void AddCustomScore(int amount)
	{
		customQuantifiableScore += amount;
		CheckWinConditions();
		UpdateObjectivesText();
	}

	/// <summary>
	/// Positive while the goal is not met, e.g. 10 - 7 = 3, and negative once it is passed.
	/// </summary>
	public int CustomScoreRemaining()
	{
		return targetQuantifiableGoal - customQuantifiableScore;
	}

	/// <summary>
	/// Pegs that are not required, not scheduled for kill and, when onlyChangable is set,
	/// changeable, whose type is in the given list.
	/// </summary>
	public static IPeg[] GetPegsOfType(PegType[] types, bool onlyChangable)
	{
		var ar = new ArrayList();
		var gos = GameObject.FindGameObjectsWithTag("Peg");
		foreach (var go in gos)
		{
			var p = (IPeg) go.GetComponent(typeof (IPeg));
			if (p == null) continue;
			if (p.IsRequired()) continue;
			if (onlyChangable && !p.CanBeChanged()) continue;
			if (p.ScheduledForKill()) continue;

			foreach (var type in types)
			{
				if (p.GetPegType() == type)
					ar.Add(p);
			}
		}
		return (IPeg[]) ar.ToArray(typeof(IPeg));
	}

	/// <summary>
	/// Both ways of adding shots are ignored once the win bonus starts. This one also tells the
	/// moves display it reloaded and reloads the cannon, while the other only raises the count and
	/// the label.
	/// </summary>
	public void AddBalls(int b)
	{
	    if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE) return;
		NumBalls += b;
		movesContainer.Reloaded();
		UpdateMovesCounter();
        mainCannon.ReloadCannon();
	}

	public void AddBallsWithoutAutomaticReload(int numberOfBalls)
	{
		if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE)
			return;

		NumBalls += numberOfBalls;
		UpdateMovesCounter();
	}

	
	/// <summary>
	/// Plain score: no floating text and no combo bonus.
	/// </summary>
	public void AddScore(int score)
	{
		AddScore(score, Vector3.zero, false, false);
	}
	
	/// <summary>
	/// Score at a world position: floating text and combo bonus are both on.
	/// </summary>
	public void AddScore(int score, Vector3 pos)
	{
		AddScore(score, pos, true, true);
	}

    /// <summary>
    /// With text and bonus, the combo bonus is hits × 20, raised by destroyedPercent and rounded up
    /// to tens: 3 hits with 0.1 destroyed gives 60 + 6 = 66, so 70 is added to the score and 66 to
    /// totalWaveScore. Every call then refreshes the score glow, checks slow motion and the win,
    /// and restarts the idle timer.
    /// </summary>
    public void AddScore(int score, Vector3 pos, bool showText, bool giveBonus)
    {
        if (showText && giveBonus)
        {
            float comboBonus = (float)addedPegCountBonus * 20f;
            comboBonus += comboBonus*destroyedPercent;
            score += Mathf.CeilToInt(comboBonus / 10) * 10;
            totalWaveScore += Mathf.FloorToInt(comboBonus);
        }
        
        // In level 1 the first points show the hit tutorial if it is present.
        if (currentLevelIndex == 1 && currentScore == 0)
        {
            var tutorial = FindObjectOfType<AimTutorial>();
            if (tutorial != null)
                tutorial.ShowHitTutorial();
        }

        currentScore += score;

        if (score > 0)
        {
            if (showText)
            {
                // World point to screen pixels, then divided by the screen size into 0..1 viewport
                // coordinates for the floating text.
                var fromPos = Camera.main.WorldToScreenPoint(pos);
                
                fromPos.x /= Screen.width;
                fromPos.y /= Screen.height;
                var t = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("FloatingText"), fromPos, Quaternion.identity, true);
                var flo = t.GetComponent<FloatingText>();
                if (flo != null)
                {
                    // Successive floating texts drift to alternating sides.
                    flo.delta.x = arcLeft ? -flo.delta.x : flo.delta.x;
                    flo.DisplayText(score.ToString());
                }
                arcLeft = !arcLeft;
            }
            ScoreScale();
			
			StartCoroutine(ShakeScoreBar(progressBar.transform));

			awardBonusBall(score);

			// When lastScoreTimer later runs out, FixedUpdate cleans up pegs mid-turn; the timer
			// is shorter in the win bonus.
			if(GameStateContainer.currentState == GameState.WIN_BONUS_MODE)
				lastScoreTimer = 0.5f;
			else
				lastScoreTimer = 2.5f;
						
		}
		GUIController.CurrentGUI.StartCoroutine(GUIController.CurrentGUI.ScoreGlow());
		
		
		CheckSlowmoConditions();
		CheckWinConditions();
		timer = timeToIdle;
    }

    /// <summary>
    /// Pulses the score label to 1.15× and, through ResetScale, back to 1, and shakes its
    /// transform.
    /// </summary>
    private void ScoreScale()
    {
        var scale = scoreAnchor.gameObject.GetComponent<TweenScale>();
        if (scale == null)
        {
            scale = scoreAnchor.gameObject.AddComponent<TweenScale>();
        }

		StartCoroutine(ShakeScoreBar(scale.transform));
		
        var tween = TweenScale.Begin(scoreAnchor, 0.15f, Vector3.one * 1.15f);
        tween.method = UITweener.Method.BounceIn;
        tween.onFinished = ResetScale;
    }

    public void ResetScale(UITweener tween)
    {
        var tr = TweenScale.Begin(scoreAnchor, 0.15f, Vector3.one);
        tr.method = UITweener.Method.BounceOut;
    }

	/// <summary>
	/// Tilts the transform at random by up to one degree about z for 0.3 s, stopping early on pause
	/// or if the transform is gone, then sets it level.
	/// </summary>
	private IEnumerator ShakeScoreBar(Transform tr)
	{
	    var timer = 0f;
	    var time = 0.3f;
	    while (timer < time && tr != null && !PauseScreenScript.IsPaused)
	    {
	        timer += Time.deltaTime;
	        var rot = UnityEngine.Random.Range(-1f, 1f);
	        tr.localEulerAngles = new Vector3(0, 0, rot);
	        yield return null;
	    }
	    tr.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Fills the bonus-ball meter as a percent of a per-shot target, a share of the three-star
	/// score that shrinks as stars are earned: 21/60 with no stars, 12/60 with one, 6/60 with two
	/// and 3/60 with three, times bonusBallTargetMultiplier. A three-star score of 60000, no stars
	/// and multiplier 1 give a target of 21000, so 10500 gathered shows 50%. The result is clamped
	/// to 0..100.
	/// </summary>
	private void awardBonusBall(float score)
	{
		//no bonusballs during tutorial.
		if (currentLevelIndex <= 1 || GameStateContainer.currentState == GameState.WIN_BONUS_MODE ||mapSettings.Goal==LevelGoals.ReachScore) return;
		
		accumulatedScore += score;
		// IF you can still earn stars
		// add bonus ball if player gained target score for that level
		float targetBonusScore=0;

		// Stars are counted from currentScore, which AddScore has already raised by this score.
		if (getNumStarsUnlocked() == 3){
			targetBonusScore= targetScore3Stars * (3 / 60f * bonusBallTargetMultiplier);
		}
		else if (getNumStarsUnlocked() == 2){
			targetBonusScore= targetScore3Stars * (6 / 60f * bonusBallTargetMultiplier);
		}
		else if (getNumStarsUnlocked() == 1){
			targetBonusScore= targetScore3Stars * (12 / 60f * bonusBallTargetMultiplier);
		}
		else
		{
			targetBonusScore= targetScore3Stars * (21 / 60f*bonusBallTargetMultiplier);
		}
		
		bonusBallPercent = Mathf.Clamp(accumulatedScore / targetBonusScore * 100f, 0, 100);
		
		bonusBallContainer.SetPercentage(bonusBallPercent);
	}
	
	
	/// <summary>
	/// Each award doubles the target for the next bonus ball in this shot, empties the meter's
	/// score, adds a shot without reloading and plays the sound; the flying bonus-ball effect is
	/// skipped in RUNNING_SLOWMO.
	/// </summary>
	public void ResetBonusBallMultiplier()
	{
		bonusBallTargetMultiplier *= 2;
		accumulatedScore = 0;
		AddBallsWithoutAutomaticReload(1);
		movesContainer.UpdateSquirrels();
	    AudioManager.Instance.PlaySound("Extra Ball");
		if (GameStateContainer.currentState == GameState.RUNNING_SLOWMO)
			return;

		Instantiate(GameLibrary.GetObject("BonusBall"), Camera.main.ViewportToWorldPoint(new Vector3(0.8f, 0.85f, 40f)), Quaternion.identity);
	}

	/// <summary>
	/// Final win step: marks progress, sets WIN, stops the fans, flags tutorial completion, saves
	/// stars and score, swaps the level-done GUI for the completion popup, restores normal time and
	/// hides the game camera and GUI.
	/// </summary>
	private void levelCompleted()
	{
        // When the saved CurrentLevel is one below this level, PlayedCurrentLevel is set to -1.
        if (UserPrefs.GetInt("CurrentLevel", 0) == currentLevelIndex - 1)
        {
            UserPrefs.SetInt("PlayedCurrentLevel", -1);
        }
        if (MusicManager.Instance != null)
            MusicManager.Instance.ToggleBonus(false);
		GameStateContainer.currentState = GameState.WIN;

		TurnOffFanPegs();
		TutorialPopupManager.CompletedLastLevel = true;
        // A first win is when the user's CurrentLevel is exactly one below this level.
        if (AdventureFrameworkGrandWizard.Instance.user != null && AdventureFrameworkGrandWizard.Instance.user.CurrentLevel + 1 == LevelData.MainHUD.currentLevelIndex)
        {
            TutorialPopupManager.CompletedLastLevelFirstWin = true;
        }

		LevelService.RefreshCurrentLevel(currentLevelIndex);
		CheckNewHighscore();

		NGUITools.SetActive(levelDoneGUI, false);
		levelCompleteGUI.Open();

		// Undoes the slowed or sped-up time from the end bonus and sets the physics step back to
		// 0.02.
		Time.timeScale = 1.0f;
		Time.fixedDeltaTime = 0.02f*Time.timeScale;
		HideCamera();

	}

	private void TurnOffFanPegs()
	{
		var fans = FindObjectsOfType<FanPeg>();
		foreach (var peg in fans)
		{
			peg.TurnOffFan();
		}
	}

	private void TurnOnFanPegs()
	{
		var fans = FindObjectsOfType<FanPeg>();
		foreach (var peg in fans)
		{
			peg.TurnOnFan();
		}
	}

	public void HideCamera()
	{
		gameCamera.SetActive(false);
		GUIController.CurrentGUI.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reactivates the game camera, while the GUI stays inactive.
	/// </summary>
	public void ShowCamera()
	{

		gameCamera.SetActive(true);
		GUIController.CurrentGUI.gameObject.SetActive(false);
	}

	/// <summary>
	/// A failed result records 0 stars and 0 score; otherwise the stars earned and currentScore are
	/// saved.
	/// </summary>
	public void CheckNewHighscore(bool failed = false)
	{
	    if (failed)
	    {
			LevelService.UpdateLevel(currentLevelIndex, 0, 0);
		    return;
	    }

		//Save data
	    LevelService.UpdateLevel(currentLevelIndex, getNumStarsUnlocked(), currentScore);
	}

	/// <summary>
	/// Thresholds are checked from the top: with 2000, 4000 and 6000, a score of 4500 gives 2.
	/// </summary>
	private int getNumStarsUnlocked()
	{
		if (currentScore >= targetScore3Stars)
		{
			return 3;
		}
		else if (currentScore >= targetScore2Stars)
		{
			return 2;
		}
        else if (currentScore >= targetScore)
        {
            return 1;
        }
		else
		{
			return 0;
		}
		
	}


    public void UpdateMovesCounter()
	{
		movesLabel.text = MainHUD.NumBalls.ToString();
	}

	/// <summary>
	/// ReachScore levels hide the objectives bar. Otherwise the text comes from the objective and
	/// is replaced, with a glow, only when it changed.
	/// </summary>
	public void UpdateObjectivesText()
	{
	    if (mapSettings.Goal == LevelGoals.ReachScore)
        {
            objectives.SetActive(false);
            return;
        }
	    
        var progressText = mapSettings.Objective.ProgressCounterText(mapSettings);

		if (objectivesText.text != progressText)
		{
			objectivesText.text = progressText;
			GUIController.CurrentGUI.StartCoroutine(GUIController.CurrentGUI.ObjectiveGlow());
		}
	}

    /// <summary>
    /// Writes all ten conversion settings under fixed keys.
    /// </summary>
    public JObject Serialize()
	{
		return new JObject
			{
				new JProperty("explosivePegs", explosivePegs.Serialize()),
				new JProperty("spawnBallPegs", spawnBallPegs.Serialize()),
				new JProperty("bluePegs", bluePegs.Serialize()),
				new JProperty("yellowPegs", yellowPegs.Serialize()),
				new JProperty("rubberPegs", rubberPegs.Serialize()),
				new JProperty("whipPegs", whipPegs.Serialize()),
				new JProperty("hivePegs", hivePegs.Serialize()),
                new JProperty("unbreakablePegs", unbreakablePegs.Serialize()),
				new JProperty("iceBlocks", iceBlocks.Serialize()),
                new JProperty("bigUnbreakablePegs", bigUnbreakablePegs.Serialize())
			};
	}

	/// <summary>
	/// The first five keys are read every time; the last five are optional, and when one is absent
	/// that setting keeps its inspector value.
	/// </summary>
	public void Deserialize(JObject metaData){
		explosivePegs.Deserialize((JObject) metaData["explosivePegs"]);
		spawnBallPegs.Deserialize((JObject) metaData["spawnBallPegs"]);
		bluePegs.Deserialize((JObject) metaData["bluePegs"]);
		rubberPegs.Deserialize((JObject) metaData["rubberPegs"]);
		whipPegs.Deserialize((JObject) metaData["whipPegs"]);
		if (metaData["yellowPegs"] != null)
		{
			yellowPegs.Deserialize((JObject) metaData["yellowPegs"]);
		}

	    if (metaData["hivePegs"] != null)
	    {
	        hivePegs.Deserialize((JObject) metaData["hivePegs"]);
	    }
        if (metaData["unbreakablePegs"] != null)
        {
            unbreakablePegs.Deserialize((JObject)metaData["unbreakablePegs"]);
        }
        if (metaData["iceBlocks"] != null)
        {
            iceBlocks.Deserialize((JObject)metaData["iceBlocks"]);
        }
        if (metaData["bigUnbreakablePegs"] != null)
        {
            bigUnbreakablePegs.Deserialize((JObject)metaData["bigUnbreakablePegs"]);
        }
	}
    
    /// <summary>
    /// Restarts the countdown, then skips hints below level 3, while paused and during tutorials;
    /// otherwise lets the objective show a hint through an IngameTutorialHelper that is added on
    /// first use.
    /// </summary>
    private void Idle()
    {
        timer = timeToIdle;
        
        if (currentLevelIndex < 3 ||
            GameStateContainer.currentState == GameState.PAUSED ||
            GameStateContainer.currentState == GameState.TUTORIAL_RUNNING ||
            GameStateContainer.currentState == GameState.TUTORIAL_RUNNING_SWIPE)
        {
            return;
        }
        
        var hintScript = MainHUD.gameObject.GetComponent<IngameTutorialHelper>();
		if (hintScript == null)
		{
			hintScript = MainHUD.gameObject.AddComponent<IngameTutorialHelper>();
		}
        
        objective.Idle(hintScript);
    }
	//if level has a bat nut and remove bat nut from array
    private bool LevelHasBatNut()
    {
        // With a bat nut present and more than one combo slot, one slot is removed, twoNuts is set
        // and false is returned, and after that false keeps coming back. Only a bat nut with a
        // single slot and no earlier removal returns true, which makes callers skip combo
        // randomization.
        if (GameObject.Find("BatNut(Clone)") != null && comboPeg.Length>1)
        {
            Array.Resize(ref comboPeg, comboPeg.Length - 1);
			twoNuts = true;
	        return false;
		}
		if (GameObject.Find("BatNut(Clone)") != null && twoNuts){
			
			return false;
		}
		
		if (GameObject.Find("BatNut(Clone)") != null) 
				return true;
				
        return false;
    }

	/// <summary>
	/// Twin-ball mode takes priority over the BonusLevel state, which negative level indexes use.
	/// </summary>
	private void SetCannonState(){
		if (MainHUD.NumBallsAliveAtOnce == 2){
			mainCannon.SetCannonState(CannonState.TwinBall);
		}else if (MainHUD.currentLevelIndex < 0){
			mainCannon.SetCannonState(CannonState.BonusLevel);
		}else{
			mainCannon.SetCannonState(CannonState.Normal);
		}
	}

	/// <summary>
	/// Turns fan pegs back on, undoing TurnOffFanPegs in levelCompleted.
	/// </summary>
	public void Resume() {
		TurnOnFanPegs();
	}
}
