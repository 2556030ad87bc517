/*
 * Runs the locker-room hub, a camera rig that tweens between named CameraPosition points, with
 * swipes following each point's left and right neighbour names. Pan replaces the position and
 * rotation tweens, hides the previous point's buttons and reveals the new point's buttons near the
 * end of the move. For special targets it also chains a finish callback: OpenWardrobe, OpenMachine
 * or another swipe. Start sets up music, fades, Facebook-dependent buttons and delayed popups.
 * Update cycles random avatar animations and keeps the Facebook UI in sync every frame.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LockerRoom : SweetMonoBehaviour
{

	public GameObject selfieButton;
	
	/// <summary>
	/// Entries are matched by GameObject name in Pan; curIndex holds the matched entry's index and
	/// drives Swipe.
	/// </summary>
	public List< CameraPosition > positions;
	/// <summary>
	/// The point last panned to. It is null before the first Pan, which is how Pan tells the first
	/// move from later ones.
	/// </summary>
	public CameraPosition lastRot { get; set; }
	private int curIndex = 0;

	private TweenPosition posManager;
	private TweenRotation rotManager;

	public AnimationCurve positionCurve;
	public AnimationCurve rotationCurve;

	public Wardrobe WardrobeCamera;
	
	public GameObject giftBox;
	public GameObject fbConnect;
	
	public SendGiftPopup giftPopup;
	
	public GameObject flowerDustPopup;
	
	public GameObject avatarSystem;
	
	public GameObject FacebookPopup;

	public CoinWindow coinWindow;

	public CoinsHolder coinsHolder;
	
	public int TimeBetweenRandomAnimations = 6;
	private float timer;
	private Avatar avatarScript;
	public Animation wardrobeAnimation;
		
	public GameObject dreamMachine;

	private Quaternion avatarBaseRot;
	
	public GameObject noLivesPopup;
	
	void Start()
	{
		TargetFramerateHelper.DetermineCurrentFramerate();

		FadeManager.FadeIn(1.3f);
		ShopManager.Init();
		avatarBaseRot = avatarSystem.transform.rotation;
		MusicManager.Instance.StartWorldMusic();
		Pan("Main", 3.0f, UITweener.Method.EaseOut);
		
		// CanSpin is a one-shot flag: when it is 1, the camera moves to the machine after 1.1 s
		// and the flag is cleared.
		if(UserPrefs.GetInt("CanSpin") == 1)
		{
			StartCoroutine(SwipeToMachineFromWorldPopup());
			UserPrefs.SetInt("CanSpin", 0);
		}
		
		if(FB.IsLoggedIn)
		{
			StartCoroutine(OpenInviteMenuIfPrompt());
			FbConnectedMode();	
		}
		else
		{
			FbNotConnectedMode();
		}
		
		avatarScript = avatarSystem.GetComponent<Avatar>();
		
		TutorialPopupManager.ShowTutorialInLockerRoom();
		
		GameLibrary.Init();
		timer = TimeBetweenRandomAnimations;
		StartCoroutine(ShowFacebookPopup());
	}

	private IEnumerator ShowFacebookPopup()
	{
		// Skipped entirely when CurrentLevel is 9. Otherwise, after one second, the Facebook popup
		// is shown once, and only to signed-in users with no Facebook id.
		if(UserPrefs.GetInt("CurrentLevel") == 9)
		{
			yield break;
		}

		yield return new WaitForSeconds(1.0f);

		if(AdventureFrameworkGrandWizard.Instance.IsAuthenticated && string.IsNullOrEmpty(AdventureFrameworkGrandWizard.Instance.user.FacebookId)
			&& !AdventureFrameworkGrandWizard.Instance.HasShownFacebookPopup)
		{
			FacebookPopup.SetActive(true);
			AdventureFrameworkGrandWizard.Instance.HasShownFacebookPopup = true;
		}
	}
	
	private IEnumerator SwipeToMachineFromWorldPopup()
	{
		yield return new WaitForSeconds(1.1f);
		FromHubToMachine();
	}

	public IEnumerator RandomizeAvatarAnimation()
	{
		yield return new WaitForSeconds(1.0f);	
		string[] animations = {"Happy", "Idle1", "Idle2"};
		int rnd = UnityEngine.Random.Range(0, animations.Length);
		avatarScript.SetAnimation(animations[rnd], false, true);
	}
	public void ConnectToFacebook()
	{
		FacebookWrapper.FacebookConnect();
	}

	private void BuyCoins()
	{
		var navigateCoinWindow = new NavigateCoinWindow(coinWindow);
		History.Instance.PushHistory(navigateCoinWindow);
		coinsHolder.ToothBlingEffect();
	}

	/// <summary>
	/// Static, so once the pending-request menu has been opened, no LockerRoom instance auto-opens
	/// it again during this run.
	/// </summary>
	private static bool pendingRequestsHasBeenShownAlready = false;

	private IEnumerator OpenPendingRequestMenuWhenGiftMenuIsNotShowing()
	{
		if (!HasPendingRequests())
		{
			yield break;
		}
		
		// Polls once per frame until the gift popup closes, so the request menu never opens on top
		// of it.
		while (giftPopup.IsOpen)
		{
			yield return null;
		}

		OpenGiftMenu();
	}
	
	public void OpenGiftMenu()
	{
		pendingRequestsHasBeenShownAlready = true;
		NavigateSendGiftPopup navigate = new NavigateSendGiftPopup(giftPopup, GiftPopupType.AnswerRequest);
		History.Instance.PushHistory(navigate);
	}

	public IEnumerator OpenInviteMenuIfPrompt()
	{
		// LastTimeInvitePrompt holds "first", "second" or a ToBinary DateTime. "first" never
		// prompts. "second" is rewritten to 4.5 days ago, so it passes the 4-day check and prompts
		// at once. A stored time prompts only after 4 days have passed.
		string lastTimePrompt = UserPrefs.GetString("LastTimeInvitePrompt", "first");

		if (lastTimePrompt == "first")
		{
			yield break;
		}

		if (lastTimePrompt == "second")
		{
			lastTimePrompt = "" + DateTime.Now.AddDays(-4.5).ToBinary();
			UserPrefs.SetString("LastTimeInvitePrompt", lastTimePrompt);
		}

		var lastPromptDate = DateTime.FromBinary(long.Parse(lastTimePrompt));

		if (DateTime.Now < lastPromptDate.AddDays(4))
		{
			yield break;
		}

		NavigateSendGiftPopup navigator = new NavigateSendGiftPopup(giftPopup, GiftPopupType.InviteAFriend);
		History.Instance.PushHistory(navigator);
	}
	
	public bool IsFinished()
	{
		// Valid only after a Pan has created posManager; the tween disables itself when it ends.
		return !posManager.enabled;
	}
	
	public void Pan(string targetPositionName, float secondsToPan, UITweener.Method method)
	{
		// Old tweens are destroyed so that each pan starts from the current transform.
		if(posManager != null)
		{
			Destroy(posManager);
		}
		
		if(rotManager != null)
		{
			Destroy(rotManager);
		}
		
		foreach(CameraPosition position in positions)
		{
			if(position.name == targetPositionName)
			{
				
				posManager = gameObject.AddComponent<TweenPosition>();
				rotManager = gameObject.AddComponent<TweenRotation>();
				
				posManager.from = transform.position;
				posManager.to = position.transform.position;
				posManager.duration = secondsToPan;
				posManager.method = method;
				posManager.animationCurve = positionCurve;
				
				rotManager.from = transform.eulerAngles;
				rotManager.to = position.transform.eulerAngles;
				rotManager.duration = secondsToPan;
				rotManager.method = method;
				rotManager.animationCurve = rotationCurve;
				
				posManager.enabled = true;
				rotManager.enabled = true;
				
				curIndex = positions.IndexOf(position);
				
				Avatar avatar = avatarSystem.GetComponent<Avatar>();
				
				if(targetPositionName == "Main")
				{
					StartCoroutine(RandomizeAvatarAnimation());
					timer = TimeBetweenRandomAnimations;
					
					if(FbConnectCheck())
					{
						FbConnectedMode();
					}
					else
					{
						FbNotConnectedMode();
					}
					
					if(lastRot != null && lastRot.name == "OutsideWardrobe")
					{
						avatarSystem.transform.rotation = avatarBaseRot;
						UserPrefs.SetInt("NewCostume", 0);
					}
					if(lastRot != null && lastRot.name == "Machine")
					{
						avatarSystem.transform.rotation = avatarBaseRot;
					}
					// On the first pan this shortens only the button reveal delay below to 0.01 s;
					// the tween durations were set earlier.
					if(lastRot == null)
					{
						secondsToPan = 0.01f;
					}
					avatar.allowSpin = true;
					
				}
				
				if(lastRot != null)
				{
					
					// Leaving Main stops the avatar's spin; returning to Main re-enables it above.
					if(lastRot.name == "Main" && targetPositionName != "Main")
					{
						avatar.allowSpin = false;
						avatar.spinSpeed = 0.0f;
					}
					
					foreach(GameObject go in lastRot.buttons)
					{
						go.SetActive(false);
					}
					
					if(targetPositionName == "OutsideWardrobe")
					{
						// Coming from the hub, history popping is blocked and the tween ends with
						// a left swipe. Coming back from inside, the wardrobe animation plays in
						// reverse from its end and the tween ends with a right swipe.
						if(lastRot.name != "InsideWardrobe")
						{
							History.Instance.OkToPopHistory = false;
							posManager.eventReceiver = gameObject;
							posManager.callWhenFinished = "SwipeLeft";
							WardrobeCamera.isClosing = false;
						}
						else
						{
							FadeManager.FadeIn(0.5f);
							
							wardrobeAnimation["Take 001"].speed = -1.00f;
							wardrobeAnimation["Take 001"].normalizedTime = 1.00f;
							wardrobeAnimation.Play("Take 001");
							posManager.eventReceiver = gameObject;
							posManager.callWhenFinished = "SwipeRight";
						}
					}
					if(targetPositionName == "InsideWardrobe")
					{
						// Entering the wardrobe eases in and doubles the pan time while the screen
						// fades and the wardrobe animation plays forward; OpenWardrobe runs on
						// arrival. For example, a 0.6 s swipe becomes 1.2 s.
						posManager.method = UITweener.Method.EaseIn;
						rotManager.method = UITweener.Method.EaseIn;
						
						FadeManager.FadeOut(1.0f);
						wardrobeAnimation["Take 001"].normalizedTime = 0.0f;
						wardrobeAnimation["Take 001"].speed = 1.0f;
						wardrobeAnimation.Play("Take 001");
						secondsToPan *= 2.0f;
						posManager.duration = secondsToPan;
						rotManager.duration = secondsToPan;
						posManager.eventReceiver = gameObject;
						posManager.callWhenFinished = "OpenWardrobe";
					}
					
					if(targetPositionName == "Machine")
					{
						posManager.eventReceiver = gameObject;
						posManager.callWhenFinished = "OpenMachine";
					}
					
					if(targetPositionName == "Machine")
					{
						TutorialPopupManager.ManualMachineActivation();
					}
				}
				lastRot = position;
				
				foreach(GameObject go in lastRot.buttons)
				{
					// Buttons appear at 90% of the pan time, for example 0.54 s for a 0.6 s swipe.
					StartCoroutine(SetActiveDelayed(go, secondsToPan * 0.9f, true));
				}
				return;
			}
		}	
		// Reached only when no position has the requested name; the camera does not move.
		Debug.LogWarning("There is no defined position named " + targetPositionName + ".");
	}
		
	public IEnumerator SetActiveDelayed(GameObject go, float seconds, bool on)
	{
		yield return new WaitForSeconds(seconds);
		if(go != null)
		{
			go.SetActive(on);
		}
	}
	
	public void OpenWardrobe()
	{
		WardrobeCamera.OpenWardrobe();
		MetricsManager.MetaVisitWardrobe();
	}

	public void OpenMachine()
	{
		MetricsManager.MetaVisitMachine(FlowerDustManager.Instance.TotalDust >= SlotManager.SPIN_COST);
        dreamMachine.GetComponent<DreamMachine>().OnEnable();
	}
	
	void Update()
	{
		// Once the countdown reaches zero, a random animation starts after one second and the
		// countdown restarts from TimeBetweenRandomAnimations.
		while(timer <= 0.0f)
		{
			StartCoroutine(RandomizeAvatarAnimation());
			timer = TimeBetweenRandomAnimations;
		}
		timer -= Time.deltaTime;
		
		SetPopup();
	}

	private void SetPopup()
	{
		if(FbConnectCheck())
		{
			FbConnectedMode();
		}
	}

	private void FbNotConnectedMode()
	{
		selfieButton.SetActive(false);
		giftBox.SetActive(false);
		fbConnect.SetActive(true);
	}
	
	private bool cachedGiftBoxIsActive;
	
	private void FbConnectedMode()
	{
		selfieButton.SetActive(true);
		fbConnect.SetActive(false);

		var isActive = HasPendingRequests();
		giftBox.SetActive(isActive);
		
		// The request menu is auto-started only when the pending state differs from the cached one
		// and it has never been shown. For example, going from no requests to some opens it once.
		if (isActive == cachedGiftBoxIsActive || pendingRequestsHasBeenShownAlready)
		{
			return;
		}
		
		cachedGiftBoxIsActive = isActive;
		StartCoroutine(OpenPendingRequestMenuWhenGiftMenuIsNotShowing());
		
	}

	private static bool HasPendingRequests()
	{
		// Requests count as pending only in a Facebook session.
		return IngameRequestManager.PendingRequests.Count > 0 && AdventureFrameworkGrandWizard.Instance.IsFacebook;
	}

	private bool FbConnectCheck()
	{
		if(FB.IsLoggedIn)
		{
			return true;
		}
		return false;
	}
	
	public void Swipe(bool right)
	{
		if(GameStateContainer.currentState != GameState.RUNNING && GameStateContainer.currentState != GameState.TUTORIAL_RUNNING)
		{
			return;
		}
		string newPos;
		
		if(right == true)
		{
			newPos = positions[curIndex].rightSwipe;
		}
		else
		{
			newPos = positions[curIndex].leftSwipe;
		}
		
		// The machine object is turned on for any target other than Main, and turned off half a
		// second after heading back to Main, once the pan is under way.
		if(newPos != "Main")
		{
			dreamMachine.SetActive(true);
		}
		else if(dreamMachine.activeSelf == true)
		{
			StartCoroutine(SetActiveDelayed(dreamMachine, 0.5f, false));
		}
		
		// An empty neighbour name means there is no move in that direction.
		if(newPos != string.Empty)
		{
			Pan(newPos, 0.6f, UITweener.Method.EaseOut);
		}
	}

	public void FromHubToMachine()
	{
		NavigateFromHubToMachine navigator = new NavigateFromHubToMachine(this);
		History.Instance.PushHistory(navigator);
	}

	public void FromMachineToHub()
	{
		History.Instance.PopHistory();
	}

	private void FromHubToWardrobe()
	{
		NavigateFromHubToWardrobe navigator = new NavigateFromHubToWardrobe(this, WardrobeCamera);
		History.Instance.PushHistory(navigator);
	}

	/// <summary>
	/// Also called by name as a tween-finished callback set up in Pan.
	/// </summary>
	public void SwipeRight()
	{
		AudioManager.Instance.PlaySound("Swipe Right");
		Swipe(true);
	}

	public void SwipeLeft()
	{
		AudioManager.Instance.PlaySound("Swipe Left");
		Swipe(false);
	}
}
