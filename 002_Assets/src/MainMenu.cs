/*
 * Runs the world-map menu scene. Start picks at most one opening popup (daily bonus, else the spin
 * popup), initialises the shop and boosts, resets time scale, and builds the static WorldContainer
 * at a chosen start world. Each frame, Update sets the field of view, hides the main GUI while the
 * level popup is open, toggles the world arrows, turns horizontal drags into world rotations, and
 * after a short delay opens the next level popup when WorldAction asks to progress. Level clicks
 * record the level's stars, which the spin-popup check reads, and push level or no-lives
 * navigators onto History. Avatar coroutines find the waypoints of a level button and its
 * predecessor, then place the avatar or run it between them.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.AdventureFramework;
using RngEngine.GameEngine;
using System.Collections.Generic;
using Assets.Cysavan.Extensions;

public class MainMenu : SweetMonoBehaviour
{
    public LevelPopup popup;
    public GameObject mainGUI;
    public NoLivesGUI noLivesPopup;
    public UnlockedBoosterPopup boosterPopup;
    public WorldCompletedPopup worldPopup;
    public GameModeUnlockedPopup gameModePopup;
    public CoinWindow coinWindow;
    public CoinsHolder coinsHolder;

    /// <summary>
    /// Static, so other code can reach the current WorldContainer. It is rebuilt in each Start.
    /// </summary>
    public static WorldContainer worlds;
    public DailyBonus DailyBonusWindow;
	public CanSpinPopup CanSpinPopup;
	
    private Vector3 touchStartPosition; // Where we touch the screen

    public GameObject avatar;
    private GameObject avatarInstance;
	
	/// <summary>
	/// Static, so it keeps the stars a level had when it was clicked across scene loads, for
	/// CheckIfStarCounterIsFull to compare against WorldAction.JustWonStars.
	/// </summary>
	private static int amountOfStarsBeforeFinishingLevel = 0;

    public GameObject leftArrow;
    public GameObject rightArrow;
	
    public float avatarScale = 5.0f;

    /// <summary>
    /// This is the important lvl button we've clicked on. It either unlocks a feature or the next level.
    /// </summary>
    private ILevelButton currentLevelButton;

    /// <summary>
    /// The time since the last time we pressed a world arrow
    /// </summary>
    private float prevPress;

    /// <summary>
    /// The delay for showing the next level popup after closing the daily bonus popup
    /// </summary>
    private float delayOnPopupTimer = 0.5f;
	
    /// <summary>
    /// Set by RunToNextLevel and DebugPlaceAvatar, and cleared by PlaceAvatar once the run
    /// animation starts.
    /// </summary>
    private bool avatarShouldRun = false;

    public void FacebookConnect()
    {
        FacebookWrapper.FacebookConnect();
    }

    private void Start()
    {
		TargetFramerateHelper.DetermineCurrentFramerate();
		
        // The daily bonus takes priority; the spin popup is only considered when the daily bonus
        // does not open.
        if (DailyBonusWindow.ShouldOpen())
        {
            DailyBonusWindow.Open();
        }
		else if (CanSpinPopup.ShouldOpen())
        {
			StartCoroutine(CheckForDelaysOrBreaksOnCanSpinPopup());
        }
       
        PlayerPrefs.Save();
		
		FadeManager.FadeIn( 1.3f );
        
        MusicManager.Instance.StartWorldMusic();

        StartCoroutine(ShowTutorialOnWorld());

		// Init coin shop and so on
		ShopManager.Init();
        
        // Refresh boost manager list
        BoostManager.Refresh();

        // Restores normal speed; fixedDeltaTime becomes 0.02 × 1 = 0.02 seconds.
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        
		// Create the worldConainer, set the current world and hi-ress the visual world
		
        bool preventSkipping = (UserPrefs.GetInt("CurrentLevel") == UserPrefs.GetInt("LastPlayedLevel"));
        // When the current level equals the last played one, the map starts at the current world.
        // Otherwise it starts at the last played world, falling back to the current world.
        int startworld = preventSkipping ?
            WorldContainer.GetCurrentWorld() :
            UserPrefs.GetInt("LastPlayedWorld", WorldContainer.GetCurrentWorld()); // for the usecase where a user leaves the game and comes back. Reset to the world where the user is
		
		// For the useCase where a user just barely finished a world's last level
		// and we want to prevent skipping a world but focus on it
		if ( preventSkipping && WorldAction.DidJustFinishLastLevelOnAWorld && WorldContainer.GetCurrentWorld() <= WorldContainer.MAX_WORLD ) 
	    {
            // For example, finishing world 3's last level makes world 4 current, so the map starts
            // on world 3. The pending ProgressAutomatic is stashed and later restored by
            // PlaceAvatarAfterRotation.
            startworld--;
            WorldAction.ProgressAfterUnlockingWorld = WorldAction.ProgressAutomatic;
        }
        
		worlds = new WorldContainer( startworld, this );
		
		worlds.CurrentWorld.SwitchHiRes();
    }

    private IEnumerator CheckForDelaysOrBreaksOnCanSpinPopup()
    {
        yield return new WaitForSeconds(0.5f); // this delay allows, mostly, the daily bonus popup to be displayed.
                                               // after this it returns a null. This allows it to go past booster popup

        while (WorldAction.BoosterPopupIsShowing) // just one frame should delay finably.
        {
            yield return null;
        }

        // The spin popup is skipped when the star counter would be full with the just-won stars
        // and the world of the last played level has not unlocked its bonus level. Otherwise it
        // opens.
        StarCounter starCounterscript = FindObjectOfType<StarCounter>();
		if (starCounterscript != null && CheckIfStarCounterIsFull(starCounterscript))
        {
            foreach (World world in FindObjectsOfType<World>())
            {
                if (world.LevelIndex == WorldContainer.GetCORRECTWorldByLevelNumber(UserPrefs.GetInt("LastPlayedLevel")))
                {
                    if (!world.HasUnlockedBonusLevel())
                    {
                        yield break;
                    }
                }
            }
        }

        CanSpinPopup.Open();
    }

	private static bool CheckIfStarCounterIsFull( StarCounter starCounterscript )
	{
		// Adds only the stars gained on this play. For example, Count 10, JustWonStars 3, 1 star
		// before and Max 12 gives 10 + 2 = 12 ≥ 12, which is full.
		return starCounterscript.Count + (WorldAction.JustWonStars - amountOfStarsBeforeFinishingLevel) >= starCounterscript.Max;
	}
	
	private IEnumerator ShowTutorialOnWorld()
    {
        // Waits one frame, then until the spin popup has closed, so that the tutorial is not shown
        // over it.
        yield return null;

		while (WorldAction.CanSpinPopupIsShowing) // just one frame should delay finably.
		{
		    yield return null;
		}

        TutorialPopupManager.ShowTutorialOnWorld(this);
    }

    public bool modalIsOpen()
    {
        // Only the level popup counts as modal here.
        if (popup.gameObject.activeSelf) return true;
        return false;
    }

    public int GetAmountOfStarsFromCertainLevel(int levelNumber)
    {
        int amountOfStars = 0;

        // Returns the stars of the first matching loader that has a LevelButton child, or 0 if
        // none matches.
        LevelButtonLoader[] levelButtonLoaders = FindObjectsOfType<LevelButtonLoader>();
        foreach (LevelButtonLoader lbl in levelButtonLoaders)
        {
            if (lbl.levelIndex == levelNumber)
            {
                LevelButton lb = lbl.gameObject.GetComponentInChildren<LevelButton>();
                if(lb != null)
                    return lb.Stars;
            }
        }

        return amountOfStars;
    }

    private void Update()
    {
        Camera.main.fieldOfView = getCurrentFOV();

        if (modalIsOpen())
        {
            if (mainGUI.activeSelf) mainGUI.gameObject.SetActive(false);
            return;
        }
        if (!mainGUI.activeSelf) mainGUI.gameObject.SetActive(true);

        // Index 0 drives the left arrow and index 1 the right arrow.
        bool[] notatend = worlds.IsNotAtEnd();
        leftArrow.SetActive(notatend[0]);
        rightArrow.SetActive(notatend[1]);


        if (worlds.Idle)
        {
            if (Input.GetButtonDown("Fire1"))
            {
                // The press position is the reference. While held, a horizontal drift over 150
                // pixels rotates once and resets the reference, so one long drag can rotate again,
                // limited by the 0.65 s gate in RotateRight and RotateLeft.
                touchStartPosition = Input.mousePosition;
            }

            if (Input.GetButton("Fire1"))
            {
                float touchLength = (Input.mousePosition - touchStartPosition).x;

                // make sure the touch was big enough to toggle screen change - distance between start and end touch position
                if (Mathf.Abs(touchLength) > 150)
                {
                    // move the background right - Right to left touchdrag 
                    if (touchLength > 0)
                    {
                        RotateRight();
                    }
                    else
                    {
                        RotateLeft();
                    }
                    touchStartPosition = Input.mousePosition;
                }
            }
        }
        
        // delayOnPopupTimer starts at 0.5 and counts down each frame. Only once it is negative is
        // progression checked, every frame.
        if(delayOnPopupTimer < 0)
        {
            if (WorldAction.ShouldProgress())
            {
                // This local variable shadows the field; the field is set later when
                // LevelButtonClick runs.
                ILevelButton currentLevelButton = WorldAction.NextLevelButton();
                if (currentLevelButton != null)
                {
                    StartCoroutine(WaitAWhileForLevelPopup(currentLevelButton));
                }
                // Cleared after one check so that the popup is not queued again on the next frame.
                WorldAction.ProgressAutomatic = false;
            }
        }
        else
        {
            delayOnPopupTimer -= Time.deltaTime;
        }
    }

    private IEnumerator WaitAWhileForLevelPopup(ILevelButton lb)
    {
		// first time play test
		float time = 2.0f;
		// On a first play (CurrentLevel 0) the total wait is 0.4 s instead of 2 s. Half comes
		// before waiting out the booster and spin popups, and half after.
		if( UserPrefs.GetInt("CurrentLevel", 0) == 0 ) time = 0.4f;
		
    	yield return new WaitForSeconds(time/2);

        while (WorldAction.BoosterPopupIsShowing)
		{
			yield return null;
		}
		
		yield return null;
		
		while (WorldAction.CanSpinPopupIsShowing)
		{
		    yield return null;
		}
		
		yield return new WaitForSeconds(time/2);
			
        LevelButtonClick(lb);
    }

    public void RotateRight()
    {
        // Ignores presses within 0.65 s of the last rotation, and any press outside the IN_MENU
        // state.
        if(Time.time-prevPress < 0.65f || GameStateContainer.currentState != GameState.IN_MENU)
            return;
        
        StartCoroutine(worlds.RotateRight());
        AudioManager.Instance.PlaySound("Swipe Right");
        prevPress = Time.time;
    }

    public void RotateLeft()
    {
        if (Time.time - prevPress < 0.65f || GameStateContainer.currentState != GameState.IN_MENU)
            return;
        
        StartCoroutine(worlds.RotateLeft());
        AudioManager.Instance.PlaySound("Swipe Left");
        prevPress = Time.time;
    }

    private float getCurrentFOV()
    {
        // The editor, the web player and landscape use 36 degrees; portrait uses 55.
        if (Application.isWebPlayer || Application.isEditor) return 36f;
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight) return 36f;
        return 55f;
    }

    private void DisableDawnOwl()
    {
        GameObject dawnowlObject = GameObject.Find("DawnOwl");
        if (dawnowlObject != null)
        {
            DawnOwl dawnowl = dawnowlObject.GetComponent<DawnOwl>();
            if (dawnowl != null)
            {
                dawnowl.DisableTextBubble();
            }
        }
    }

    public void LevelButtonClick(ILevelButton levelButton)
    {
        DisableDawnOwl();

        // The button and its star count are recorded before the modal check, so they update even
        // when no popup opens.
        currentLevelButton = levelButton;
		
		amountOfStarsBeforeFinishingLevel = GetAmountOfStarsFromCertainLevel( currentLevelButton.LevelIndex );

        LevelData.bgToInherit = worlds.CurrentWorld.background;

        if (modalIsOpen()) return;

		// With lives, the level popup is pushed and the game-mode popup may follow. Without lives,
		// the no-lives popup is pushed, and OnLifeBought reopens the level popup for
		// currentLevelButton.
		if( LifeManager.Instance.HasLives )
		{
			NavigateLevelPopup navigator = new NavigateLevelPopup(popup, levelButton.Settings, levelButton.LevelIndex, false ); 
	        History.Instance.PushHistory(navigator);
	        OpenGameModePopup(levelButton);
		}
		else
		{
            NavigateNoLives navigator = new NavigateNoLives(noLivesPopup, OnLifeBought);
			History.Instance.PushHistory(navigator);
		}
    }

    /// <summary>
    /// Opens the game-mode popup once per goal kind, on a level whose goal no earlier level has:
    /// levels count up from 1, bonus levels (negative) from -1 among themselves. The shown kinds
    /// are kept in the user's prefs.
    /// </summary>
    private void OpenGameModePopup(ILevelButton levelButton)
    {
        string key = "GameModeUnlocked" + levelButton.Settings.Goal;
        int sign = System.Math.Sign(levelButton.LevelIndex);
        // For level 7 this checks levels 1 to 6, and for bonus level -3 it checks -1 and -2.
        // Levels 1 and -1 check nothing and fall through to the prefs check.
        for (int i = 1; i < Mathf.Abs(levelButton.LevelIndex); i++)
        {
            if (MapSettingsManager.Instance.GetLevelSettings(sign * i).Goal == levelButton.Settings.Goal) return;
        }
        if (UserPrefs.GetInt(key) == 1) return;
        UserPrefs.SetInt(key, 1);
        gameModePopup.OpenPopup(levelButton.Settings.Objective);
    }

    private void OnLifeBought()
    {
        StartCoroutine(OpenLevelDelayed());
    }

    public IEnumerator OpenLevelDelayed()
    {
        DisableDawnOwl();
        yield return new WaitForSeconds(0.1f);

        if (currentLevelButton != null)
        {
            NavigateLevelPopup navigator = new NavigateLevelPopup(popup, currentLevelButton.Settings, currentLevelButton.LevelIndex, false);
            History.Instance.PushHistory(navigator);
        }
    }

    public void OpenCoins(GameObject button)
    {
        // The clicked button's collider is disabled so that it cannot open the coin window twice.
        button.collider.enabled = false;
        
        DisableDawnOwl();

        NavigateCoinWindow navigator = new NavigateCoinWindow(coinWindow, null, null, button);
        History.Instance.PushHistory(navigator);
        coinsHolder.ToothBlingEffect();
    }

    private IEnumerator EnabelButtonCollider(GameObject button)
    {
        yield return new WaitForSeconds(.8f);

        button.collider.enabled = true;
    }

    public void RunToNextLevel() {
        avatarShouldRun = true;
    }

    public void PlaceAvatar(GameObject world, int levelIndex)
    {
        StartCoroutine(PlaceAvatar(world.transform, levelIndex));
    }
    public IEnumerator PlaceAvatar(Transform root, int levelIndex)
    {
		// If a fade-in is running, this waits one frame first.
		if( FadeManager.IsFadingIn ) yield return null;
	    
        // Does nothing while an avatar already exists; callers destroy avatarInstance first to
        // force a new placement.
        if (avatarInstance == null)
        {
            //find waypoints
            Transform end =  null;
            Transform start = null;
			
            // yield one frame. The level buttons might not be available if this is updated during world transtition
			// and then we would not be able to find the waypoints needed
			yield return null;
			
            // The button for levelIndex gives the end waypoint, and the one for levelIndex-1 gives
            // the start waypoint. Inactive buttons are skipped, so only the shown world's buttons
            // count.
            GameObject[] allLevels = GameObject.FindGameObjectsWithTag("LevelButton");
            foreach (GameObject go in allLevels)
            {
                if ( !go.activeInHierarchy ) continue;
                
                ILevelButton lb = go.GetInterfaceInChildren<ILevelButton>();
                if (lb.LevelIndex == levelIndex)
                    end = lb.WayPoint;
                else if (lb.LevelIndex == levelIndex-1)
                    start = lb.WayPoint;
            }

            //Place avatar at correct position
			Avatar newAv = null;
            // Only the previous button found: stand at start. End found with no run requested, or
            // a run with no previous button: stand at end. A run with both found: run from start
            // to end.
            if (start != null && end == null)
            {
				newAv = InitAvatar( start.position);
				// Scale and parent are applied a frame after instantiation.
				yield return null;
				newAv.transform.localScale = new Vector3( avatarScale, avatarScale, avatarScale );
				newAv.transform.parent = start;
                newAv.allowSpin = false;
                avatarInstance = newAv.gameObject;
            }
            else if ( 
                (!avatarShouldRun && end != null) // if a level is unlocked after being played
                || (avatarShouldRun && start == null && end != null) // if the first level is ever unlocked
                )
            {
				newAv = InitAvatar( end.position);
				yield return null;
				newAv.transform.localScale = new Vector3( avatarScale, avatarScale, avatarScale );
				newAv.transform.parent = end;
                newAv.allowSpin = false;
				avatarInstance = newAv.gameObject;
            }
            else if (avatarShouldRun) {
                avatarShouldRun = false;
				newAv = InitAvatar( start.position);
				yield return null;
				avatarInstance = newAv.gameObject;
				newAv.gameObject.transform.localScale = new Vector3( avatarScale, avatarScale, avatarScale );
				newAv.transform.parent = end;
                yield return new WaitForSeconds(0.1f);
                newAv.allowSpin = false;
                if( newAv.gameObject.activeInHierarchy )
                    newAv.SetAnimation("Run", true, true);
                newAv.transform.LookAt(end);
                float t = 0;
                while (t < 1 && newAv.gameObject != null) {
                    // Dividing by 3 makes the run from start to end take about three seconds.
                    t += Time.deltaTime / 3;
                    newAv.transform.position = Vector3.Lerp(start.position, end.position, t);
                    yield return null;
                }
            }

            // Any placed avatar then switches from Run to Idle2 and turns to face world +X over
            // about a third of a second (t += deltaTime × 3).
            if (newAv != null) {
                float t = 0;
                Quaternion fromRotation = newAv.transform.rotation;
                Quaternion toRotation = Quaternion.LookRotation(Vector3.right, Vector3.up);

                if(newAv.gameObject.activeInHierarchy) {
                    newAv.SetAnimation("Run", true, false);
                    newAv.SetAnimation("Idle2", false, true);
                }

                while (t < 1 && newAv != null)
                {
                    t += Time.deltaTime * 3;
                    newAv.transform.rotation = Quaternion.Lerp(fromRotation, toRotation, t);
                    yield return null;
                }
            }

            yield return null;
        }
    }

    public void RotateLeftAndPlaceAvatar(int levelIndex) {
        RotateLeft();
        // Idle is forced false so that PlaceAvatarAfterRotation waits until worlds.Idle turns true
        // again.
        worlds.Idle = false;

        StartCoroutine(PlaceAvatarAfterRotation(levelIndex));
    }

    private IEnumerator PlaceAvatarAfterRotation(int levelIndex) {
        while (!worlds.Idle) {
            yield return null;
        }

        // The old avatar is destroyed immediately, because PlaceAvatar does nothing while
        // avatarInstance exists.
        DestroyImmediate(avatarInstance);
        avatarInstance = null;

        PlaceAvatar(worlds.CurrentWorld.gameObject, levelIndex);
        // Restores the progression flag that Start stashed when it stepped back one world.
        WorldAction.ProgressAutomatic = WorldAction.ProgressAfterUnlockingWorld;
    }

    private Avatar InitAvatar(Vector3 position)
    {
        Avatar a = (Instantiate(avatar, position, Quaternion.identity) as GameObject).GetComponent<Avatar>();
        // The layer is applied a frame later, recursively over the whole avatar hierarchy.
        StartCoroutine(SetLayer(a.gameObject, LayerMask.NameToLayer("GUI2")));

        return a;
    }

    private IEnumerator SetLayer(GameObject obj, int layer)
    {
        yield return null;
        SetLayerRecursively(obj, layer);
    }
    void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;

        //Iterate over children
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public int testModeEndTarget = 1;

    /// <summary>
    /// Each call replaces the avatar, requests a run, and moves the target one level further.
    /// </summary>
    public void DebugPlaceAvatar()
    {
        if (avatarInstance != null)
        {
            Destroy(avatarInstance);
        }
        avatarInstance = null;

        avatarShouldRun = true;

        worlds.PlaceAvatarIfWorldExists(testModeEndTarget - 1, worlds.CurrentWorld.LevelIndex);

        testModeEndTarget++;
    }
}
