/*
 * Plays background music as a singleton that survives scene loads, switching among the world loop,
 * level music with ambience, and the bonus tracks. Callers start tracks through StartWorldMusic,
 * PlayMusic and ToggleBonus. Update fades volumes every frame: playBonus decides whether level
 * music fades down or back up toward musicTargetVolume, which SetVolume sets. SetMusic mutes or
 * unmutes every source together.
 */
using UnityEngine;
using Assets.Cysavan.AdventureFramework;

public class MusicManager : SweetMonoBehaviour {
	
	private static MusicManager instance = null;
	
	public static MusicManager Instance {
		get {
			if (instance == null) {
				GameObject managerTemplate = (GameObject)ResourceHandler.Load("Audio/MusicManager_object");
				instance = ((GameObject) GameObject.Instantiate(managerTemplate)).GetComponent<MusicManager>();
			}
			return instance;
		}
	}
	
	public AudioSource worldMusicLoop, bonusMusicLoop;
	
	private bool playBonus;
	public AudioSource music, ambience, bonus, bonusIntro;
	
	private bool musicOn = true;
	
	/// <summary>
	/// Any second copy destroys itself, so only the first instance survives scene loads.
	/// </summary>
	private void Awake() {
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		} else {
			instance = this;
		}
		DontDestroyOnLoad(this.gameObject);
	}
	
	public void StartWorldMusic() {
		// Returns early when only the world loop is already playing, so that loop is not
		// restarted; a MusicOn preference of 0 also blocks it.
		if (!music.isPlaying && !bonusMusicLoop.isPlaying && worldMusicLoop.isPlaying)
			return;
			
		if (UserPrefs.GetInt("MusicOn", 1) == 0)
			return;
			
		worldMusicLoop.Stop();
		bonusMusicLoop.Stop();
		music.Stop();
		ambience.Stop();
		
		worldMusicLoop.volume = maxMusicVolume;
		worldMusicLoop.Play();
	}
	public void StopWorldMusic() {
		worldMusicLoop.Stop();
	}
	
	private float soundChangeSpeed = 0.5f;
	private float maxMusicVolume = 0.25f;
	private float musicTargetVolume = 0.25f;
	
	private void Update() {
		if (instance != this) {
			Destroy(gameObject);
			return;
		}
			
		// At 0.5 per second, the bonus tracks fade from 0.25 to silence in half a second, and then
		// both are stopped.
		if (!playBonus && bonus.volume > 0) {
			bonusIntro.volume = bonus.volume = bonus.volume - soundChangeSpeed * Time.deltaTime;
			if (bonus.volume <= 0) {
				bonus.Stop();
				bonusIntro.Stop();
			}
		}
		if (playBonus && (music.volume > 0 || bonusMusicLoop.volume > 0)) {
			bonusMusicLoop.volume = music.volume = music.volume - soundChangeSpeed * Time.deltaTime;
		}
		if (!playBonus) {
			// Outside the bonus, fades back up toward the chosen volume and clamps any overshoot
			// from a large frame time.
			if (music.volume < musicTargetVolume || bonusMusicLoop.volume < musicTargetVolume) {
				bonusMusicLoop.volume = music.volume = music.volume + soundChangeSpeed * Time.deltaTime;
				
				if (music.volume > musicTargetVolume) {
					music.volume = musicTargetVolume;
				}
				if (bonusMusicLoop.volume > musicTargetVolume) {
					bonusMusicLoop.volume = musicTargetVolume;
				}
			}
		}
	}
	public void SetMusic(bool on) {
		if (!on) {
			worldMusicLoop.Stop();
		} else {
			// World music starts only when switching from off to on in the world, locker_room or
			// shop scenes; the mute flags below are updated after StartWorldMusic runs.
			if (!musicOn) {
				if (Application.loadedLevelName == "world" || Application.loadedLevelName == "locker_room" || Application.loadedLevelName == "shop") {
					StartWorldMusic();
				}
			}
		}
		musicOn = on;
		ambience.mute = !musicOn;
		music.mute = !musicOn;
		bonus.mute = bonusIntro.mute = !musicOn;
		worldMusicLoop.mute = bonusMusicLoop.mute = !musicOn;
	}
	public void SetVolume(float volume) {
		if (!musicOn) {
			return;
		}
		// Volume is capped at maxMusicVolume, 0.25. During the bonus only the target changes, and
		// the fade-up in Update applies it once the bonus ends.
		if (volume > maxMusicVolume) {
			volume = maxMusicVolume;
		}
		musicTargetVolume = volume;
		if (!playBonus) {
			ambience.volume = music.volume = volume;
		}
		if (volume >= 1f) {
			ambience.volume = 0.15f;
		}
	}
	
	public void ToggleBonus(bool on) {
		if (on) {
			playBonus = true;
			bonusIntro.volume = bonus.volume = maxMusicVolume;
			if (!bonusIntro.isPlaying) {
				bonusIntro.Play();
			}
			if (!bonus.isPlaying) {
				// The looping bonus track is scheduled 47.702 seconds after the intro starts;
				// neither track is restarted if it is already playing.
				bonus.PlayDelayed(47.702f);
			}
		} else {
			playBonus = false;
		}
	}
	
	public void PlayMusic(AudioClip clip, BackgroundType levelType = BackgroundType.WINDMILL_FOREST) {
		// A null clip keeps the current clip, so the call just restarts it with volume and pitch
		// reset.
		if (clip != music.clip && clip != null) {
			music.clip = clip;
		}
		
		worldMusicLoop.Stop();
		musicTargetVolume = maxMusicVolume;
		music.volume = maxMusicVolume;
		ambience.volume = 0.15f;
		music.pitch = 1f;
		ambience.pitch = 1f;
		
		switch (levelType) {
		case BackgroundType.BONUS_LEVEL:
			music.Stop();
			ambience.Stop();
			bonusMusicLoop.Play();
			break;
		case BackgroundType.CREEPY_TOWN:
			bonusMusicLoop.Stop();
			music.Play();
			ambience.Play();
			music.pitch = 0.5f;
			ambience.pitch = 0.1f;
			ambience.volume = 0.15f;
			LuckyPot luckyPot = FindObjectOfType<LuckyPot>();
			if (luckyPot)
				luckyPot.SetCreepy();
			break;
		default:
			bonusMusicLoop.Stop();
			music.Play();
			ambience.Play();
			break;
		}
		
		// The bonus_scene scene always gets the bonus loop, overriding whatever levelType chose.
		if (Application.loadedLevelName == "bonus_scene") {
			music.Stop();
			ambience.Stop();
			bonusMusicLoop.Play();
		}
	}
}
