/*
 * Loads and saves the music and sound preferences and applies them to the audio managers. The
 * checkboxes are inverted, so checked means off. It also cycles quality levels, and opens the
 * end-game popup on quit with time scale restored.
 */
using UnityEngine;
using System.Collections;

public class SettingsMenu : SweetMonoBehaviour {

    public UICheckbox musicButton;
    public UICheckbox soundButton;

	void Start()
	{
		// A missing preference defaults to 1, meaning on.
		musicOn = UserPrefs.GetInt("MusicOn", 1) == 1;

        if (MusicManager.Instance != null)
		    MusicManager.Instance.SetMusic(musicOn);
		
        if(musicButton!=null)
            musicButton.isChecked = !musicOn;

		soundOn = UserPrefs.GetInt("SoundOn", 1) == 1;
		
		AudioManager.Instance.SetAudio(soundOn);

        if(soundButton!=null)
            soundButton.isChecked = !soundOn;
		
	}
	
	
	void Update()
	{
		if(Application.loadedLevelName != "game_scene") { return; }
	}
	
	public void ChangeQuality()
	{
		// Cycles through the quality levels, wrapping from the highest back to level 0.
		if(QualitySettings.GetQualityLevel() >= QualitySettings.names.Length - 1)
		{
			QualitySettings.SetQualityLevel(0);
		}
		else
		{
			QualitySettings.IncreaseLevel();
		}
	}
	
	/// <summary>
	/// isChecked means muted, so music is on when unchecked; the choice is saved before being
	/// applied.
	/// </summary>
	public void ToggleMusic (bool isChecked) {
		musicOn = !isChecked;
		UserPrefs.SetInt("MusicOn", musicOn ? 1 : 0);
		MusicManager.Instance.SetMusic(musicOn);

        ToggleCheckMarkStatus(musicButton.transform, !musicOn);
    }

	public void ToggleSound (bool isChecked) {
		soundOn = !isChecked;
		UserPrefs.SetInt("SoundOn", soundOn ? 1 : 0);
		AudioManager.Instance.SetAudio(soundOn);

        ToggleCheckMarkStatus(soundButton.transform, !soundOn);
    }

    void ToggleCheckMarkStatus(Transform button, bool status)
    {
        // Looks only at direct children named "OffIcon_GUI" and shows them while the sound or
        // music is off.
        foreach (Transform child in button)
        {
            if (child.name == "OffIcon_GUI")
            {
                child.gameObject.SetActive(status);
            }
        }
    }
	
	public void QuitPressed()
	{
		// Quitting is ignored during the win bonus mode.
		if(GameStateContainer.currentState == GameState.WIN_BONUS_MODE) { return; }
		
		StopAllCoroutines();
		// Restores normal time so the popup and any following scene are not left paused.
		Time.timeScale = 1;

        EndGamePopup.Open();

	}

	public void TogglePause()
	{
        // SendMessage reaches every component on this GameObject that has an OnClick method.
        gameObject.SendMessage("OnClick");
	}

	private IEnumerator SetTimeScale(float scale)
	{
		Time.timeScale = scale;
		// Reapplies the scale after each frame for as long as the game stays paused.
		while(GameStateContainer.currentState == GameState.PAUSED)
		{
			yield return new WaitForEndOfFrame();
			Time.timeScale = scale;
		}
	}

    public EndGamePopup EndGamePopup;

    public bool musicOn, soundOn;
    private bool open = false;
}
