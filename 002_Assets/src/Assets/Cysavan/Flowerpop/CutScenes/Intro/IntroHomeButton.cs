/*
 * On click, starts a 0.7-second fade-out and begins loading the world scene at once.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.CutScenes.Intro {
	public class IntroHomeButton : SweetMonoBehaviour {
		
		public IntroHomeButton() {}

		public void OnClick () {
			FadeManager.FadeOut(0.7f);
			Application.LoadLevelAsync("world");
		}
	}
}
