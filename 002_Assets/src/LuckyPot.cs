/*
 * Ambient pot that hides itself in CollectItems levels and otherwise plays its ambience sound.
 * Every frame it copies the global AudioManager mute state onto that sound.
 */
using UnityEngine;

public class LuckyPot : SweetMonoBehaviour {

    public GameObject[] resizableObjects;
    public AudioSource ambience;

	void Start () {
        if(LevelData.MainHUD.mapSettings.Goal == LevelGoals.CollectItems) {
            gameObject.SetActive(false);
        }
        // The SetActive(false) above makes activeSelf false at once, so the sound never starts in
        // CollectItems levels.
        if(gameObject.activeSelf) {
            ambience.Play();
        }
	}
	
	void Update () {
        if(AudioManager.IsMuted && !ambience.mute) {
            ambience.mute = true;
        }
        else if(!AudioManager.IsMuted && ambience.mute) {
            ambience.mute = false;
        }
	}

    /// <summary>
    /// Lowers both the volume and the pitch of the ambience.
    /// </summary>
    public void SetCreepy() {
        ambience.volume = 0.1f;
        ambience.pitch = 0.22f;
    }
}
