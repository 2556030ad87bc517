/*
 * On click, fades out and reloads the scene named "level" plus the current level index.
 */
using UnityEngine;

public class RestartButton : SweetMonoBehaviour {
    void OnClick () {

        FadeManager.FadeOut();
        Application.LoadLevelAsync("level" + LevelData.MainHUD.currentLevelIndex);
	}
}
