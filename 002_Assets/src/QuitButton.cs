/*
 * On click, turns bonus music off, fades out and loads the world scene asynchronously.
 */
using UnityEngine;

public class QuitButton : SweetMonoBehaviour {
	void OnClick () {

        MusicManager.Instance.ToggleBonus(false);
        FadeManager.FadeOut();
        Application.LoadLevelAsync("world");
	}
}
