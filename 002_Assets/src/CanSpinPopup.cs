/*
 * Popup that sends the player to the locker_room scene when they have at least 3000 dust, past
 * level 12, after playing a level this session. It opens through the History stack like other
 * IPopup types, and a static flag stops it from reappearing until dust drops below the spin cost.
 */
using UnityEngine;

public class CanSpinPopup : SweetMonoBehaviour, IPopup
{
	/// <summary>
	/// Static, so it is shared by all instances and lasts across scene loads for the whole run.
	/// </summary>
	static bool hasShownCanSpinPopup = false;
	
	public bool ShouldOpen()
	{
		// Clears the shown flag once dust falls below SPIN_COST, so the popup can appear again
		// after the player saves back up to 3000.
		if(hasShownCanSpinPopup && FlowerDustManager.Instance.TotalDust < SlotManager.SPIN_COST)
		{
			hasShownCanSpinPopup = false;
		}
		
		return AdventureFrameworkGrandWizard.Instance.HasPlayedALevelThisSession == true && 
		FlowerDustManager.Instance.TotalDust >= 3000 &&
		hasShownCanSpinPopup == false &&
		UserPrefs.GetInt("CurrentLevel", 0) > 12 &&
		WorldAction.DidJustFinishLastLevelOnAWorld == false;
	}
	
	public void Open()
	{
		NavigatePopup p = new NavigatePopup(this);
		
		History.Instance.PushHistory(p);
	}
	
	/// <summary>
	/// The order here matters: the showing flag and the CanSpin pref are set first, then the screen
	/// fades. The popup then leaves History with PopWithoutNavigate, because the async scene load
	/// that follows replaces the current screen.
	/// </summary>
	public void OnClick()
	{
		WorldAction.CanSpinPopupIsShowing = false;
		
		UserPrefs.SetInt("CanSpin", 1);
		FadeManager.FadeOut();
		History.Instance.PopWithoutNavigate();

        Application.LoadLevelAsync("locker_room");
	}
	
	public void Close()
	{
		History.Instance.PopHistory();
	}
	
	public void OpenPopup()
	{
		gameObject.SetActive(true);
		
		WorldAction.CanSpinPopupIsShowing = true;
		
		hasShownCanSpinPopup = true;
	}
	
	
	/// <summary>
	/// Plays the reverse animation and deactivates the object 1.5 seconds later. The showing flag
	/// is cleared at once, before the animation ends.
	/// </summary>
	public void ClosePopup()
	{
		WorldAction.CanSpinPopupIsShowing = false;
		 
		Animator animation = gameObject.GetComponent<Animator>();
		
		animation.SetTrigger("ReverseAnimation");
		
		Invoke("hideObject", 1.5f);
	}
	
	void hideObject()
	{
		gameObject.SetActive(false);
	}
}
