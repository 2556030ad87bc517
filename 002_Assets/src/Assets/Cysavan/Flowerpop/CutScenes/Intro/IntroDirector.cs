/*
 * Runs the intro's exit. Start fills the chat bubble with a localized string. Once IntroCamera
 * calls WaitForUserInput, a left mouse release starts LoadLockerRoom, which hides the bubble,
 * waits 0.5 s, fades out over 0.7 s, waits for the fade and loads locker_room asynchronously.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;
using System.Collections;
	
namespace Assets.Cysavan.Flowerpop.CutScenes.Intro {
	public class IntroDirector : SweetMonoBehaviour {

		private bool waitingForUserInput = false;

		private IntroCamera introCamera;

		public IntroDirector() {}

		// Use this for initialization
		public void Start () {
			introCamera = FindObjectOfType<IntroCamera>();

			GameObject.Find("ChatBubble").GetComponentInChildren<TextMesh>().text = TextResource.GetString("intro.exclamation");
		}

		public void WaitForUserInput() {
			waitingForUserInput = true;
		}

		// Update is called once per frame
		public void Update () {
			// Clicks made before the dialog opens are ignored.
			if (!waitingForUserInput) {
				return;
			}

			if (Input.GetMouseButtonUp(0)) {
				StartCoroutine(LoadLockerRoom());
			}
		}

		private IEnumerator LoadLockerRoom() {
			introCamera.ExitDialog();

			yield return new WaitForSeconds(0.5f);

			FadeManager.FadeOut(0.7f);

			yield return new WaitForSeconds(0.7f);

			Application.LoadLevelAsync("locker_room");
		}
	}
}
