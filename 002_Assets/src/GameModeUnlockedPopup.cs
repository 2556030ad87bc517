/*
 * Shows a popup filled in by the given Objective. While the static pause flag is set, the game
 * freezes 0.1 s after opening. Close restores timeScale to 1, sets pause back to true, and hides
 * the popup.
 */
using System.Collections;
using Assets.Cysavan.Flowerpop.GameModes;
using UnityEngine;

public class GameModeUnlockedPopup : SweetMonoBehaviour
{
	/// <summary>
	/// Because this is static, setting it false skips the freeze for the next popup of this type.
	/// Close sets it back to true.
	/// </summary>
	public static bool pause = true;

	public UISprite icon;
	public TextMesh info;
	public TextMesh description1;
	public TextMesh description2;

	public void OpenPopup(Objective objective)
	{
		NGUITools.SetActive(gameObject, true);

		if (pause)
		{
			// WaitForSeconds uses scaled time, so timeScale drops to 0 after 0.1 s of game time.
			StartCoroutine(ToggleTimeScale(0.1f, 0));
		}

		objective.PopulateGameModeUnlockedPopup(info, description1, description2, icon);
	}

	private IEnumerator ToggleTimeScale(float delay, float timeScale)
	{
		yield return new WaitForSeconds(delay);
		Time.timeScale = timeScale;
	}

	void Close()
	{
		Time.timeScale = 1f;
		pause = true;
		NGUITools.SetActive(gameObject, false);
	}
}
