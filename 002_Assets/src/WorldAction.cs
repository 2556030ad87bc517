/*
 * Holds static flags that decide whether the map menu may move the avatar to the next level on its
 * own, plus a lookup for the next level's button. ShouldProgress combines the popup flags, the
 * game state and the stored levels. These checks read UserPrefs on every call, and one of them can
 * also clear ProgressAutomatic.
 */
using UnityEngine;
using Assets.Cysavan.Flowerpop.GUI;

using Assets.Cysavan.Extensions;

public static class WorldAction {
	public static bool CanSpinPopupIsShowing = false;
	public static bool BoosterPopupIsShowing = false; 
	static int lastPlayedLevel = 0;
	static LevelButton levelButton;
	static int firstLevelDelay = 10;

	public static bool IsCollectingStars {
		get;
		set;
	}
	
	public static bool DidJustFinishLastLevelOnAWorld {
		get;
		set;
	}

	public static bool ProgressAutomatic
	{
		get;
		set;
	}

	public static bool ProgressAfterUnlockingWorld
	{
		get;
		set;
	}

	public static bool AllStarsAreCollected
	{
		get;
		set;
	}

	public static int CurrentWorld
	{
		get;
		set;
	}

	public static int JustWonStars
	{
		get;
		set;
	}

	static WorldAction()
	{
		// Automatic progress starts enabled only when the stored current level is 1 or below at
		// the time the class is first used.
		if (UserPrefs.GetInt("CurrentLevel", 0) <= 1)
		{
			ProgressAutomatic = true;
		}
	}

	public static bool ShouldProgress()
	{
		// The terms are evaluated left to right and stop at the first false one, so
		// SpecialPopupCase runs, and can clear ProgressAutomatic, only after the earlier checks
		// pass.
		return ProgressAutomatic && !IsCollectingStars && GameStateIsRunning() && AvatarStandsOnNewLevel() && !SpecialPopupCase() && !CheckIfLastLevel() && !CanSpinPopupIsShowing && !BoosterPopupIsShowing;
	}

	public static bool AllowFastProgress()
	{
		// Fast progress is refused only when the level-9 popup case holds and the game is not
		// running; this call can also clear ProgressAutomatic.
		if(SpecialPopupCase() && !GameStateIsRunning())
		{
			return false;
		}

		return true;
	}
	
	static bool SpecialPopupCase()
	{
		// At level 9 with a FlowerDustTutorial value below 2, automatic progress is switched off
		// and stays off until some caller sets it again.
		if(UserPrefs.GetInt("CurrentLevel", 0) == 9 && UserPrefs.GetInt("FlowerDustTutorial", 0) < 2){
			ProgressAutomatic = false;
			return true;
		}
		
		return false;
	}

	static bool GameStateIsRunning()
	{
		return GameStateContainer.currentState == GameState.RUNNING;
	}
	
	static bool AvatarStandsOnNewLevel()
	{
		// The avatar counts as standing on a new level when the last played level equals the
		// current level; both default to 0.
		return UserPrefs.GetInt("CurrentLevel", 0) == UserPrefs.GetInt("LastPlayedLevel", 0);
	}

	static bool CheckIfLastLevel()
	{
		if(UserPrefs.GetInt("CurrentLevel", 0) == WorldContainer.MAX_LEVEL)
		{
			return true;
		}
		return false;
	}

	public static ILevelButton NextLevelButton()
	{
		var nextLevelIndex = UserPrefs.GetInt("CurrentLevel", 0) + 1;
		ILevelButton nextButton = null;

		foreach (var button in GameObject.FindGameObjectsWithTag("LevelButton"))
		{
			// Inactive buttons are skipped. If several active buttons share the index, the last
			// one found wins, and null is returned when none matches.
			if (!button.gameObject.activeInHierarchy) continue;
			var interfaceInChildren = button.GetInterfaceInChildren<ILevelButton>();
			if(interfaceInChildren.LevelIndex == nextLevelIndex)
			{
				nextButton = interfaceInChildren;
			}
		}
		return nextButton;
	}
}
