/*
 * Confirmation popup for leaving a level. Open pushes a NavigatePopup onto History, while
 * OpenPopup and ClosePopup show or hide the popup and pause or resume the game state. EndGame
 * records exit metrics and removes balls in the game scene, then restores normal time. It then
 * hands over to LevelFailedPopup when a life was consumed, or otherwise fades out and loads the
 * world scene.
 */
using System;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Flowerpop.GameModes;
using UnityEngine;

public class EndGamePopup : SweetMonoBehaviour, IPopup 
{
	public LevelFailedPopup LevelFailedPopup;
	public TextMesh Text;

	public void Open()
	{		
		var endGamePopup = new NavigatePopup(this);
		History.Instance.PushHistory(endGamePopup);
	}

	public void OpenPopup()
	{
		NGUITools.SetActive(gameObject, true);
        Text.text = TextResource.GetString("endGame.Message");
		GameStateContainer.currentState = GameState.PAUSED;
	}

	public void ClosePopup()
	{
		NGUITools.SetActive(gameObject, false);
		GameStateContainer.currentState = GameState.RUNNING;
	}

	public void Cancel ()
	{
		History.Instance.PopHistory(null);
	}

	public void EndGame()
	{
        AdventureFrameworkGrandWizard.Instance.HasPlayedALevelThisSession = true;

        WorldAction.JustWonStars = 0;

        if (Application.loadedLevelName == "game_scene")
	    {
	        // Elapsed time is truncated to whole seconds, so 95.8 s is reported as 95.
	        var passedTimeSinceStart = DateTime.Now - LevelData.MainHUD.StartTime;
	        MetricsManager.ProgressionLevelExit(LevelData.MainHUD.currentLevelIndex, LevelData.MainHUD.NumBalls, (int) passedTimeSinceStart.TotalSeconds);

            var balls = FindObjectsOfType(typeof(Ball));
            foreach (Ball ball in balls)
            {
                Destroy(ball.gameObject);
            }

            var peggleCannon = FindObjectOfType<PeggleCannon>();
            peggleCannon.disabled = true;
	    }

        // Resets timeScale to 1 and sets fixedDeltaTime to 0.02 × 1 = 0.02 s, undoing any time
        // scaling in the level.
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        // When a life was consumed, this popup's history entry is popped before LevelFailedPopup
        // opens. Otherwise the world scene loads behind a 0.7 s fade.
        if (LifeManager.Instance.LifeWasConsumed)
		{
			History.Instance.PopHistory(null);
			LevelFailedPopup.Open();
		}
		else
		{
			FadeManager.FadeOut(0.7f);
			Application.LoadLevelAsync("world");
		}
		NGUITools.SetActive(gameObject, false);
	}
}
