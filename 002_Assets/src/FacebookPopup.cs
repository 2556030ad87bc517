/*
 * A popup that registers itself with History on Start and stops the Avatar from spinning. Spinning
 * is allowed again when ClosePopup hides the popup.
 */
using Assets.Cysavan.AdventureFramework.TooltipPopup;
using Assets.Cysavan.AdventureFramework;
using UnityEngine;

public class FacebookPopup : MonoBehaviour, IPopup
{
	private Avatar avatar;

	// Use this for initialization
	void Start ()
	{
		// Expects an Avatar in the scene. ClosePopup reuses this reference to re-enable spin.
		avatar = FindObjectOfType<Avatar>();
		avatar.allowSpin = false;

        var navigatePopup = new NavigatePopup(this);
		History.Instance.PushHistory(navigatePopup);
	}

	private void ConnectToFacebook()
	{
        FacebookWrapper.FacebookConnect();
	}

	private void Close()
	{
		History.Instance.PopHistory(null);
	}

	public void OpenPopup()
	{

	}

	public void ClosePopup()
	{
		gameObject.SetActive(false);
		avatar.allowSpin = true;
	}
}
