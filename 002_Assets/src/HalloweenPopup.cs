using UnityEngine;
using System.Collections;
using Assets.Cysavan.AdventureFramework.SeasonalEvents;

public class HalloweenPopup : SweetMonoBehaviour, ISeasonal
{
	public TweenScale AvatarTween;
	public ParticleSystem ChestGlow;
	public Animation ChestAnimation;
	public GameObject[] FrameTextArray;
	public GameObject[] ButtonTextArray;
	public GameObject BackgroundFade;
	public GameObject Button;

	private TweenScale CloseTween;
	private bool open;
	public bool IsOpen {get; private set;}

	private int head;
	private int body;

	/// <summary>
	/// Plays the animation + particles and sets the real text.
	/// </summary>
	public void OpenChest()
	{
		// Blocks repeated taps until the reveal coroutine re-enables input. After the claim, input
		// stays off.
		Button.collider.enabled = false; ;
		if(!open)
		{
			ChestAnimation.Play();
			ChestGlow.Play();
			AvatarTween.enabled = true;
			StartCoroutine(SetTextFramesAndCollider());
			open = true;
		}
		else 
		{
			ClaimOutfit();
			StartCoroutine(ClosePopup());
		}
	}

	/// <summary>
	/// Claims the outfit and syncs them with the server.
	/// </summary>
	private void ClaimOutfit()
	{
		// Head and body are unlocked locally. The server sync happens only when online and
		// authenticated, body first and then head.
		AvatarService.UnlockAvatar(head, body, null);
		if (Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
		{
			LateUploadManager.syncBody(body);
			LateUploadManager.syncHead(head);

		}
	}

	private IEnumerator SetTextFramesAndCollider() 
	{
		// The text swaps after the avatar tween's delay, and input is re-enabled one second later.
		yield return new WaitForSeconds(AvatarTween.delay);

		//Sets the correct text for the popup.
		FrameTextArray[0].SetActive(false);
		FrameTextArray[1].SetActive(true);
		FrameTextArray[2].SetActive(true);

		ButtonTextArray[0].SetActive(false);
		ButtonTextArray[1].SetActive(true);
		yield return new WaitForSeconds(1);

		Button.collider.enabled = true;
	}

	/// <summary>
	/// Shows the closing animation of the popup.
	/// </summary>
	/// <returns>Because of time</returns>
	private IEnumerator ClosePopup()
	{
		BackgroundFade.SetActive(false);
		// The closing tween must be the first TweenScale found on this object or its children.
		TweenScale tween = this.GetComponentInChildren<TweenScale>();
		tween.enabled = true;
		yield return new WaitForSeconds(tween.duration);
		IsOpen = false;

		DawnOwl owl = FindObjectOfType<DawnOwl>();
		if(owl)
			owl.enabled = true;

		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Enables the popup for the player to see.
	/// </summary>
	public void Show()
	{
		// Head and body share one id. The popup is hidden at CurrentLevel 0 or if either part is
		// already owned.
		head = body = 16;
		if (UserPrefs.GetInt("CurrentLevel", 0) == 0 || AvatarService.Body.Contains(body) || AvatarService.Head.Contains(head))
		{
			Hide();
			return;
		}
		
		// The glow stays paused and the owl is disabled until the popup closes.
		ChestGlow.Pause();
		DawnOwl owl = FindObjectOfType<DawnOwl>();
		if(owl)
			owl.enabled = false; 
		IsOpen = true;
	}

	public void Hide() 
	{
		this.gameObject.SetActive(false);
	}
}
