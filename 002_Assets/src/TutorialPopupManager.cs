using UnityEngine;

/// <summary>
/// Static state and tutorial triggers across the world map, levels and locker room.
/// </summary>
public class TutorialPopupManager {

	/// <summary>
	/// Set when a level ends and cleared after ShowTutorialOnWorld runs.
	/// </summary>
	public static int LastPlayedLevel = 0; //the last played level, 1 index
	public static bool CompletedLastLevel; //whether or not they completed the last level.
	public static bool CompletedLastLevelFirstWin; //the player completed the last level
    private static bool pinkFlowerHit = false;
    public static bool AngryBeePegTutorialHasPlayed = false;

    public static void ShowTutorialOnWorld(MainMenu world) {
        //first popup tutorial for map on first creation of "current level"
        if(UserPrefs.GetInt("CurrentLevel", 0) == 0) {
			TutorialManager.Instance.RunTutorial(TutorialInvokeTypes.First_time_world_map);
		}
    
        //if the player won a level, we need to handle level completion tutorials, unlock boosts, and run to the next level.
		if(CompletedLastLevelFirstWin) 
        {
			bool tutorialInvoked = HandleLevelCompletedTutorials(world);
			if(!tutorialInvoked) { //we didnt run a tutorial, so we can safely run to next level.
				world.RunToNextLevel();
			}
		}

		//Reset the flags 
		LastPlayedLevel = 0;
        CompletedLastLevel = CompletedLastLevelFirstWin = false;
	}
	
    /// <summary>
    /// Here to handle post level completion tutorials (fb, etc)
    /// </summary>
    /// <returns></returns>
	private static bool HandleLevelCompletedTutorials(MainMenu world) 
    {
        //UnlockBoosts might immediately invoke tutorials if we have a flower pot for example, so we grab it first and run it after.
        UnlockBoosts(world); 

		int lastPlayedLevelIndex = LastPlayedLevel;

		switch(lastPlayedLevelIndex) 
        {
            // Case 9 returns true even when the tutorial was already shown, which stops the
            // automatic run to the next level.
            case (9): //After level 8 won -- each tutorial attached to a completed level checks for a player flag to set a tutorial to be shown
                if (UserPrefs.GetInt("FlowerDustTutorial", 0) == 0) 
                {
                    TutorialManager.Instance.RunTutorial(TutorialInvokeTypes.First_time_complete_level_eight);
                    UserPrefs.SetInt("FlowerDustTutorial", 1);
                }
                break;
			default: //don't invoke any tutorials.
				return false;
		}
		
		return true; //it means we previously ran a tutorial
	}

	/// <summary>
	/// Handles the unlock of boosts per level.
	/// </summary>
	private static void UnlockBoosts(MainMenu world)
	{
		GameBoost triggeredBoost = BoostManager.UnlockForLevel(LastPlayedLevel);
		if(triggeredBoost != GameBoost.NONE)
        {
			world.boosterPopup.OpenPopup(triggeredBoost);
		}
	}
	
	
    /// <summary>
    /// Run the tutorial for a specific level if it exists or not depending on whether or not it's been played by the user (allows for replaying tutorials)
    /// </summary>
	public static void ShowTutorialInLevel()
    {
        // Tutorials show for any level at or below the stored progress, so replaying a level shows
        // its tutorial again.
        bool madeProgressOnLevel = (UserPrefs.GetInt("CurrentLevel", 0) >= LevelData.MainHUD.currentLevelIndex); //This uses this formula so if a player rewinds they're able to re-replay a tutorial at will
        // Defaults to "a" when there is no user, while UserDetails defaults to "b".
        string ABTest = "a";
        if (AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
        {
            ABTest = AdventureFrameworkGrandWizard.Instance.user.ABVariant;
        }

        switch (LevelData.MainHUD.currentLevelIndex)
        {
            
            case 1:
                DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_level_one_first, .5f);
                break;
            case 2:
                DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_shots, .5f);
                break;
            case 3:
                if (ABTest == "a")
                {
                    DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_rubber_peg_introduction, .3f);
                    LevelData.MainHUD.mainCannon.FreezeCannonAtPosition(new Vector3(-12.6f, 13.3f, 49.5f)); //added ability to let the main hud determine freezing cannon on a per level thing(specifically on larger bubbles, but can be used elsewhere)
                }
                else
                {
                    DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_flower_pop_introduction, .3f);
                    LevelData.MainHUD.mainCannon.FreezeCannonAtPosition(new Vector3(-8.2f, 15f, 49.5f));
                }
                break;
            case 4:
                if (ABTest == "a")
                {
                    DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_blue_flowers_new_gamemode, .65f);
                }
                else
                {
                    DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_rubber_peg_introduction, .3f);
                    LevelData.MainHUD.mainCannon.FreezeCannonAtPosition(new Vector3(-12.6f, 13.3f, 49.5f));
                }
                break;
            case 5:
                if (ABTest == "a")
                {
                    DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_level_five, .3f);
                }
                else
                {
                    DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_blue_flowers_new_gamemode, .65f);
                }
                break;
            case 7:
                DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_golden_nut_introduction, .3f);
                break;
            case 12:
                DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_hive_peg_introduction, .3f);
                LevelData.MainHUD.mainCannon.FreezeCannonAtPosition(new Vector3(-16.4f, 18.2f, 49.5f));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Tutorial that forces the player to look at the machine after gathering dust assuming they haven't played the tutorials leading up to it. Only plays it once
    /// </summary>
    public static void ManualMachineActivation()
    {
        // Runs only while the FlowerDust flag is 0 and the dust is at least 1000.
        if (UserPrefs.GetInt("FlowerDustTutorial", 0) != 0 || FlowerDustManager.Instance.TotalDust < SlotManager.SPIN_COST) 
        {
            return;
        }

        TutorialManager.Instance.RunTutorial(TutorialInvokeTypes.First_time_dream_machine_manual);
    }

    /// <summary>
    /// Shows the FlowerDust tutorial for the Unity Dream Machine
    /// </summary>
	public static void ShowTutorialInLockerRoom()
    {
        // Needs flag 1, which is set after level 8, and at least 1000 dust. Setting the flag to 2
        // at the end makes it run only once.
        if (UserPrefs.GetInt("FlowerDustTutorial", 0) == 1 && FlowerDustManager.Instance.TotalDust >= SlotManager.SPIN_COST)
        {
            LockerRoom lockerRoom = GameObject.Find("LockerRoomCamera").GetComponent<LockerRoom>();
            foreach (CameraPosition position in lockerRoom.positions)
            {
                if (position.name == "Main")
                {
                    lockerRoom.transform.rotation = (position).transform.rotation;
                    lockerRoom.transform.position = (position).transform.position;
                    foreach (GameObject button in position.buttons)
                    {
                        // Hides the main position's buttons before panning to the machine.
                        lockerRoom.StartCoroutine(lockerRoom.SetActiveDelayed(button, .01f,false));
                    }
                    break;
                }
            }

            lockerRoom.Pan("Machine", 2f, UITweener.Method.EaseInOut);
            TutorialManager.Instance.RunTutorial(TutorialInvokeTypes.First_time_dream_machine_forced);
            lockerRoom.FromHubToMachine();
            UserPrefs.SetInt("FlowerDustTutorial", 2);
        }
    }
}
