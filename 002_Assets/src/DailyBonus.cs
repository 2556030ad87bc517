using Assets.Cysavan.AdventureFramework.i18n;
using System.Collections;
using UnityEngine;

using HTTP;

/// <summary>
/// Daily-bonus popup showing five day chests. It opens while the user's DailyBonus counter is
/// positive and the device is online. OpenPopup turns the 1-based counter into a 0-based day index
/// and zeroes it, then marks earlier days checked and later days locked. Claim posts to the
/// ClaimDailyBonus endpoint. Only a 200 response runs the chest-opening coroutine, which ends by
/// granting that day's reward through FlowerDustManager or BoostManager, online or offline
/// depending on connectivity and authentication. Closing reverses the tweens and calls Remove when
/// the background fade ends, which sets the game state back to running.
/// </summary>
public class DailyBonus : SweetMonoBehaviour, IPopup
{
	public GameObject[] Chests;
	public GameObject[] Checkmarks;
	public GameObject[] Locks;
	public Material[] ChestMaterials;
	public GameObject[] Icons;
	
	public int[] RewardsForDays;
	
	public Transform[] ChestPositions;
	
	public TextMesh[] DayText;
	
	public GameObject ChestEffect;
	public GameObject ClaimChest;
	public UITweener ClaimTween;
	public GameObject ClaimedChestTop;
	public GameObject ClaimedChestBottom;
	
	public UITweener OpenTween;
	public UITweener BGAlphaTween;
	
	public TextMesh InfoText;
	
	public Material TodayMaterial;
	
	/// <summary>
	/// Set only after a 200 response. It stops ShouldOpen from reopening the popup, and it stops
	/// duplicate responses from granting the reward twice.
	/// </summary>
	bool isClaimed = false;
	
	/// <summary>
	/// 0-based day index, taken from the user's DailyBonus counter minus one. It indexes every
	/// per-day array, so those arrays must cover it.
	/// </summary>
	int currentDay;
	
	bool isClosing;
	/// <summary>
	/// Set on the first Claim press, before the request is sent. If the response is not 200, this
	/// popup instance will not send another request.
	/// </summary>
	bool hasClaimed;
	
	public bool ShouldOpen()
	{
		return isClaimed == false && AdventureFrameworkGrandWizard.Instance.user.DailyBonus > 0 && Application.internetReachability != NetworkReachability.NotReachable;
	}
	
	void SetUpSpecialDayText()
	{
		DayText[currentDay].text = "Today";
		DayText[currentDay].renderer.material = TodayMaterial;
		
		// There is no "Tomorrow" label on the last chest position, because currentDay + 1 would be
		// out of range there.
		if(currentDay != ChestPositions.Length - 1)
		{
			DayText[currentDay + 1].text = "Tomorrow";
		}
	}
	
	public void Open()
	{
	    NavigatePopup p = new NavigatePopup(this);
	    History.Instance.PushHistory(p);
	}
	
	public void OpenPopup()
	{
		// A counter of 1 gives day 0. The counter is zeroed right away, so closing without
		// claiming does not bring the popup back through ShouldOpen.
		currentDay = AdventureFrameworkGrandWizard.Instance.user.DailyBonus - 1;
		AdventureFrameworkGrandWizard.Instance.user.DailyBonus = 0;
		SetupPopup();
		gameObject.SetActive(true);
		OpenTween.Play(true);
		BGAlphaTween.Play(true);
		
		// Pauses the game while the popup is up. Remove sets the state back to RUNNING.
		GameStateContainer.currentState = GameState.PAUSED;
	}
	
	/// <summary>
	/// Callback for the claim request. Responses other than 200 are ignored, so no reward is given
	/// and no error is shown.
	/// </summary>
	void OnClaimSuccess(Request request)
	{
		if (request.response.status == 200)
		{
			if(isClaimed == true)
			{
				return;
			}
			
			isClaimed = true;
			
			StartCoroutine(SetUpClaimStuff());
		}
	}
	
	void SetupPopup()
	{
		InfoText.text = TextResource.GetString("dailyBonus.infoText");
		ChestEffect.transform.position = ChestPositions[currentDay].position;
		SetUpSpecialDayText();
		
		// Days before today get checkmarks. For example, with currentDay 2, checkmarks 0 and 1 are
		// shown.
		for(int i = 0; i < currentDay; ++i)
		{		
			Checkmarks[i].SetActive(true);	
		}
		
		Chests[currentDay].renderer.material = ChestMaterials[currentDay];
		
		
		// The upper bound is fixed at 5, so Locks needs at least five entries whatever the length
		// of ChestPositions. With currentDay 2, locks 3 and 4 are shown.
		for(int i = currentDay + 1; i < 5; ++i)
		{
			Locks[i].SetActive(true);
		}
	}
	
	public void Close()
	{
		History.Instance.PopHistory();
	}
	
	public void ClosePopup()
	{
		// A second call while the reverse tweens are running is ignored. Remove does not clear
		// this flag.
		if(isClosing == true)
		{
			return;
		}
		
		isClosing = true;
		
		foreach(ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{		
			particle.gameObject.SetActive(false);	
		}
		
		ClaimTween.Play(false);
		
		UITweener chestTween = ClaimChest.GetComponent<UITweener>();
		chestTween.Play(false);
		BGAlphaTween.Play(false);
		OpenTween.Play(false);
		
		// Remove runs when the background fade has finished playing in reverse, so the popup hides
		// after its closing animation and not before.
		BGAlphaTween.eventReceiver = gameObject;
		BGAlphaTween.callWhenFinished = "Remove";
	}
	
	public void Remove()
	{
		foreach(Transform t in transform)
		{		
			t.gameObject.SetActive(false);	
		}
		
		GameStateContainer.currentState = GameState.RUNNING;
		
		gameObject.SetActive(false);
	}
	
	public void Claim(GameObject button)
	{
		if(hasClaimed == true)
		{
			return;
		}
		
		hasClaimed = true;
		
		// The button collider is turned off so the claim button cannot be pressed again. A null
		// button is allowed, which lets Claim be called without a UI button.
		if(button != null)
		{
			button.collider.enabled = false;
		}
		
		SendClaimRequest();
	}
	
	/// <summary>
	/// Claim animation: the day's chest is swapped for a checkmark, then after 0.8 s the large
	/// claim chest appears with that day's material and icon. After another second the reward is
	/// granted. The reward depends on the coroutine finishing, so disabling the object first skips
	/// it.
	/// </summary>
	IEnumerator SetUpClaimStuff()
	{
		Chests[currentDay].SetActive(false);
		Checkmarks[currentDay].SetActive(true);
		
		ChestEffect.SetActive(false);
		
		yield return new WaitForSeconds(0.8f);
		
		AudioManager.Instance.PlaySound("Treasure chest");
		
		ClaimChest.SetActive(true);
		
		StartCoroutine(RemoveOtherChests());
		
		ClaimedChestBottom.renderer.material = ChestMaterials[currentDay];
		ClaimedChestTop.renderer.material = ChestMaterials[currentDay];
		
		Icons[currentDay].SetActive(true);
		
		yield return new WaitForSeconds(1f);
		
		GiveAwardForDay(currentDay);	
	}
	
	
	/// <summary>
	/// Rewards by day index: 0 gives 1000 dust, 1 gives 2000, 2 gives 5000, 3 gives one each of
	/// extended guide, extra moves and large bucket, and 4 gives three of each. Any other index
	/// grants nothing. Each case uses the online call only when the device is reachable and the
	/// user is authenticated, and otherwise uses the offline variant.
	/// </summary>
	void GiveAwardForDay(int day)
	{
		
		switch(day)
		{
			case 0:
			
			
			if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
			{
				FlowerDustManager.AddDust(1000);	
			}
			else
			{
				FlowerDustManager.AddDustOffline(1000);	
			}
			
			break;
			
			case 1:
			
			if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
			{
				FlowerDustManager.AddDust(2000);	
			}
			else
			{
				FlowerDustManager.AddDustOffline(2000);	
			}
			
			break;
			
			case 2:
			
			
			if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
			{
				FlowerDustManager.AddDust(5000);	
			}
			else
			{
				FlowerDustManager.AddDustOffline(5000);	
			}
			
			break;
			
			case 3:
			
			
			if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
			{
				BoostManager.AddBoostOnLine(1, GameBoost.EXTENDED_GUIDE);
				BoostManager.AddBoostOnLine(1, GameBoost.EXTRA_MOVES);
				BoostManager.AddBoostOnLine(1, GameBoost.LARGE_BUCKET);
			}
			else
			{
				BoostManager.AddBoost(1, GameBoost.EXTENDED_GUIDE);
				BoostManager.AddBoost(1, GameBoost.EXTRA_MOVES);
				BoostManager.AddBoost(1, GameBoost.LARGE_BUCKET);
			}
			
			break;
			
			case 4:
			
			
			if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
			{
				BoostManager.AddBoostOnLine(3, GameBoost.EXTENDED_GUIDE);
				BoostManager.AddBoostOnLine(3, GameBoost.EXTRA_MOVES);
				BoostManager.AddBoostOnLine(3, GameBoost.LARGE_BUCKET);
			}
			else
			{
				BoostManager.AddBoost(3, GameBoost.EXTENDED_GUIDE);
				BoostManager.AddBoost(3, GameBoost.EXTRA_MOVES);
				BoostManager.AddBoost(3, GameBoost.LARGE_BUCKET);
			}
			
			break;
			
		}	
	}

	
	/// <summary>
	/// Plays the claim tween forward and then hides its object once the tween's duration has
	/// passed.
	/// </summary>
	IEnumerator RemoveOtherChests()
	{
		ClaimTween.Play(true);
		
		yield return new WaitForSeconds(ClaimTween.duration);
		
		ClaimTween.gameObject.SetActive(false);	
	}
	
	/// <summary>
	/// Sends a form POST that carries only the auth token. The request is retried up to twice, and
	/// 3000 is passed to Send together with the callback.
	/// </summary>
	void SendClaimRequest()
	{	
		var formData = new Hashtable(1);
        formData.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
			
        Request request = new Request("POST", AdventureFrameworkGrandWizard.Endpoint + "User/ClaimDailyBonus/", formData);
		request.maximumRetryCount = 2;	
		request.Send(OnClaimSuccess, 3000);
	}
}
