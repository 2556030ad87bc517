/*
 * Level start popup. OpenLevel stores the chosen level's settings, index and reload flag, then
 * fills in the name, the goal icon and text, the earned stars with the next target score, and the
 * three boost slots. StartLevel runs only if a life is available: it hides the popup, fades out,
 * logs the start and loads the game or bonus scene asynchronously. A negative index means a bonus
 * level. Close hides the popup and, when it was opened with reload set, reloads the world scene.
 * Awake must run before OpenLevel because it caches the goal text meshes.
 */
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.Tutorial;
using System;
using System.Linq;
using UnityEngine;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Flowerpop.Enums.Extensions;
using Assets.Cysavan.Flowerpop.GameModes;

public class LevelPopup : SweetMonoBehaviour
{
	public FriendsOnLevel friendsOnLevel;
	public HighscorePopup HighscorePopup;
	private MapSettings levelSettings;
	public ConfirmPopup ConfirmPopup;
	
	public TextMesh LevelName;
	public  GameObject[] TargetScore;
	public UISprite[] Stars;
	
	public GameObject Score;
	public GameObject Flower;
	public GameObject Star;
	public GameObject ClearAll;
	public GameObject Acorn;
	public GameObject GoalTextOneLine;

	public GameObject GoalTextTwoLine;

	/// <summary>
	/// Negative values mark a bonus level; they select the bonus level name and the bonus scene.
	/// </summary>
	int levelIndex;
	bool reloadWorld = false;

	private TextMesh goalTextOne;
	private TextMesh goalTextTwo;
	private TextMesh goalTextThree;

	int stars;
	/// <summary>
	/// Set once StartLevel succeeds and never cleared in this class, so repeated Play clicks on
	/// this instance start only one scene load.
	/// </summary>
	bool levelStarted = false;

	public void Awake()
	{
		goalTextOne = GoalTextOneLine.GetComponentInChildren<TextMesh>();
		goalTextTwo = GoalTextTwoLine.FindChildByName("TextLine_1").GetComponentInChildren<TextMesh>();
		goalTextThree = GoalTextTwoLine.FindChildByName("TextLine_2").GetComponentInChildren<TextMesh>();
	}

	public void OpenLevel(MapSettings settings, int index, bool reload)
	{
		// Opening from inside a game or bonus scene counts as a retry, so the attempt count grows;
		// from any other scene it restarts at 1. The count is sent with the level-start metrics.
		if (Application.loadedLevelName == "game_scene" || Application.loadedLevelName == "bonus_scene")
		{
			LevelData.AttemptCount++;
			LevelData.MainHUD.ShowCamera();
		}
		else
		{
			LevelData.AttemptCount = 1;
		}
		
		HighscorePopup.OpenLevel(index);
		levelSettings = settings;
		levelIndex = index;
		reloadWorld = reload;

		if (BoostHandler.Instance != null)
		{
			BoostHandler.Instance.ClearBoosts();
		}

		NGUITools.SetActive(gameObject, true);

		if (levelIndex < 0)
		{
			LevelName.text = TextResource.GetString("levelPopup.bonusLevelName");
		}
		else
		{
			LevelName.text = levelSettings.LevelName;
		}

		SetLevelGoal();

		SetUnlockedStarsAndTargetScore();

		SetBoosts();

		friendsOnLevel.OpenLevel(index);
	}

	private void SetBoosts()
	{
		BoostCheckbox[] boostCheckboxes = GetComponentsInChildren<BoostCheckbox>();

		// Sorting by world x orders the slots left to right, so the First, Second and Third boost
		// types land in visual order. At least three BoostCheckbox children are needed.
		Array.Sort(boostCheckboxes, delegate(BoostCheckbox checkboxA, BoostCheckbox checkboxB)
			{return checkboxA.transform.position.x.CompareTo(checkboxB.transform.position.x);});
		
		boostCheckboxes[0].SetBoostType(levelSettings.LevelBoosts.First);
		boostCheckboxes[1].SetBoostType(levelSettings.LevelBoosts.Second);
		boostCheckboxes[2].SetBoostType(levelSettings.LevelBoosts.Third);

		var checkBoxes = GetComponentsInChildren<UICheckbox>();

		// instantTween is on only around the uncheck, so the boxes reset without animating and
		// then animate normally on later clicks.
		foreach (var component in checkBoxes)
		{
			component.instantTween = true;
			component.isChecked = false;
			component.instantTween = false;
		}
	}

	private void SetUnlockedStarsAndTargetScore()
	{
		for (int i = 0; i < Stars.Length; i++)
		{
			NGUITools.SetActive(Stars[i].gameObject, false);
			NGUITools.SetActive(TargetScore[i], false);
		}

		// With 0, 1 or 2 stars earned, the score for the next star is shown; for example, 1 star
		// shows SecondStar. At 3 stars no target is shown. Then the first stars-many star sprites
		// are turned on.
		stars = LevelService.NumberOfStars(levelIndex);

		switch (stars)
		{
			case 0:
				NGUITools.SetActive(TargetScore[0], true);
				TargetScore[0].GetComponentInChildren<TextMesh>().text = levelSettings.StarScore.FirstStar.ToString();
				break;
			case 1:
				NGUITools.SetActive(TargetScore[1], true);
				TargetScore[1].GetComponentInChildren<TextMesh>().text = levelSettings.StarScore.SecondStar.ToString();
				break;
			case 2:
				NGUITools.SetActive(TargetScore[2], true);
				TargetScore[2].GetComponentInChildren<TextMesh>().text = levelSettings.StarScore.ThirdStar.ToString();
				break;
		}

		for (int i = 0; i < stars; i++)
		{
			NGUITools.SetActive(Stars[i].gameObject, true);
		}
	}

	private void SetLevelGoal()
	{
		// Only the icon matching the objective's IconType stays active. Two-line goals use the
		// two-line layout with Line1 and Line2; other goals show only Line1.
		ObjectiveViewSetup objectiveViewSetup = (levelSettings.Objective.ObjectiveViewSetup(levelSettings));

		NGUITools.SetActive(Score, objectiveViewSetup.IconType == IconType.Score);
		NGUITools.SetActive(Flower, objectiveViewSetup.IconType == IconType.Flower);
		NGUITools.SetActive(Star, objectiveViewSetup.IconType == IconType.Star);
		NGUITools.SetActive(ClearAll, objectiveViewSetup.IconType == IconType.ClearAll);
		NGUITools.SetActive(Acorn, objectiveViewSetup.IconType == IconType.Acorn);
		
		if (objectiveViewSetup.IsTwoLiner)
		{
			NGUITools.SetActive(GoalTextOneLine, false);
			NGUITools.SetActive(GoalTextTwoLine, true);
			goalTextTwo.text = objectiveViewSetup.Line1;
			goalTextThree.text = objectiveViewSetup.Line2; 
		}
		else
		{
			NGUITools.SetActive(GoalTextOneLine, true);
			NGUITools.SetActive(GoalTextTwoLine, false);
			goalTextOne.text = objectiveViewSetup.Line1;
		}
	}

	private void PurchaseBoost(GameBoost boost, ProductID item)
	{
		// A shop confirm popup is pushed only when the player owns none of that boost; if any are
		// left, nothing happens.
		if (BoostManager.BoostCount(boost) <= 0)
		{
			NavigateConfirmPopup navigateConfirmPopup = new NavigateConfirmPopup(ConfirmPopup, ProductFactory.GetShopItem(item));
			History.Instance.PushHistory(navigateConfirmPopup);
		}
	}

	public void PurchaseBoostClick(GameObject checkbox)
	{
		GameBoost boostType = checkbox.GetComponent<BoostCheckbox>().BoostType;

		// Clicks on slots with no boost or a locked boost are ignored.
		if (boostType == GameBoost.NONE || !BoostManager.IsUnlocked(boostType))
		{
			return;
		}

		PurchaseBoost(boostType, boostType.ToStoreItem());
	}

	public void StartLevel()
	{
		if (levelStarted)
		{
			return;
		}

		// Without a life nothing happens and levelStarted stays false, so the button can be
		// pressed again later.
		if (LifeManager.Instance.HasLives)
		{
			LifeManager.Instance.LifeWasConsumed = false;
			MusicManager.Instance.StopWorldMusic();

			AudioManager.Instance.PlaySoundPersistent("Play Button");
			FadeManager.FadeOut(0.7f);

			NGUITools.SetActive(HighscorePopup.gameObject, false);
			NGUITools.SetActive(gameObject, false);

			levelStarted = true;

			MetricsManager.ProgressionLevelStarted(levelIndex, LevelData.AttemptCount, stars,BoostHandler.GetActivatedBoosts());
			StartLevelDelayed();
		}
	}

	private void StartLevelDelayed()
	{
		string levelname;
		if (levelIndex < 0)
		{
			levelname = "bonus_scene";
		}
		else
		{
			levelname = "game_scene";
		}

		LevelData.levelIndexToLoad = levelIndex;

		// Leaving from the world map records the world and level for the next visit; the scene
		// load is the same either way.
		if (Application.loadedLevelName == "world")
		{
			UserPrefs.SetInt("LastPlayedWorld", WorldContainer.GetWorldByLevelNumber(levelIndex));
			UserPrefs.SetInt("LastPlayedLevel",levelIndex);
			Application.LoadLevelAsync(levelname);
		}
		else
		{
			Application.LoadLevelAsync(levelname);
		}
	}


	public void ClosePopup()
	{
		// Goes through the navigation history, whereas Close hides the popup directly.
		History.Instance.PopHistory();
	}

	public void Close()
	{
		WorldAction.ProgressAutomatic = false;
		
		NGUITools.SetActive(HighscorePopup.gameObject, false);
		NGUITools.SetActive(gameObject, false);

		if (reloadWorld)
		{
			FadeManager.FadeOut(0.7f);
			Application.LoadLevelAsync("world");
		}
	}
}
