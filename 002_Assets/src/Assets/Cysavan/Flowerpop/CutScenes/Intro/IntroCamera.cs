/*
 * Drives the intro scene's characters. Start finds the director and the Animators of four named
 * scene objects, then starts the owl's happy loop. EnterDialog lets the director accept a click,
 * shows the chat bubble and plays the avatar's and dress's Happy state. ExitDialog hides the
 * bubble again.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.CutScenes.Intro {
	public class IntroCamera : SweetMonoBehaviour {

		private IntroDirector director;
		private Animator chatBubble;
		private Animator avatar;
		private Animator avatarClothes;
		private Animator owl;

		public IntroCamera() {}

		// Use this for initialization
		public void Start () {
			director = FindObjectOfType<IntroDirector>();

			chatBubble = GameObject.Find("ChatBubble").GetComponent<Animator>();
			avatar = GameObject.Find("GirlAvatarLOD").GetComponent<Animator>();
			avatarClothes = GameObject.Find("Dress_Basic").GetComponent<Animator>();
			owl	= GameObject.Find("owl_LOD").GetComponent<Animator>();

			owl.SetBool("HappyLoop", true);
		}
	
		public void EnterDialog() {
			director.WaitForUserInput();
			chatBubble.SetBool("enabled", true);

			avatar.Play("Happy");
			avatarClothes.Play("Happy");
		}

		public void ExitDialog() {
			chatBubble.SetBool("enabled", false);
		}

		public void EnterFinalPosition() {
		}

	}
}
