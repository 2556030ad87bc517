/*
 * Displays one notification popup and pauses the game while it is open. Open fills text, sprite
 * and colors from an INotificationPopup, plays every child tween forward and remembers the prior
 * GameState. ClosePopup reverses the tweens, restores that state and deactivates the object once
 * the longest tween has finished. PrefabLoader instantiates a prefab as a child at its local
 * origin.
 */
using System;
using UnityEngine;
using Assets.Cysavan.AdventureFramework.NotificationPopup;

public class NotificationPopupView : SweetMonoBehaviour
{
    public TextMesh Title;
    public TextMesh Description;
    public UISprite Frame;
    public UISprite Border;
    public UISprite Sprite;
	public NotificationColorScheme[] colorSchemes;
	GameState oldState;
	
    public void Close()
    {
        History.Instance.PopHistory(null);
    }

    public void ClosePopup()
    {
		float longestDuration = 0f;
		// Deactivation waits for the longest tween duration, so no reversed animation is cut off;
		// with no tweens the delay is zero.
		foreach (UITweener ii in GetComponentsInChildren<UITweener>()) {
			if (ii.duration > longestDuration) {
				longestDuration = ii.duration;
			}
			ii.Play(false);
		}
		Invoke("Deactivate", longestDuration);
		
		GameStateContainer.currentState = oldState;
		
		if(AdventureFrameworkGrandWizard.WasInvalidToken)
		{
			Application.LoadLevel("loadScreen");
		}
    }
	
	protected void Deactivate() {
		gameObject.SetActive(false);
	}

    public void Open(INotificationPopup template)
    {
        this.gameObject.SetActive(true);
		
		foreach (UITweener ii in GetComponentsInChildren<UITweener>()) {
			ii.Play(true);
		}
		
        Title.text = template.Title;
        Description.text = template.Description;
        Sprite.spriteName = template.SpriteName;
		
		// The first scheme whose Type matches wins; with no match, the frame and border keep their
		// previous colors.
		foreach (NotificationColorScheme schema in colorSchemes) {
			if (schema.Type == template.Type) {
				Frame.color = schema.FrameColor;
				Border.color = schema.BorderColor;
				break;
			}
		}
		
        this.oldState = GameStateContainer.currentState;
        GameStateContainer.currentState = GameState.PAUSED;
    }
	
	[Serializable]
	public class NotificationColorScheme
	{
		public NotificationType Type;
		public Color FrameColor;
		public Color BorderColor;
	}
}

class PrefabLoader : SweetMonoBehaviour {
	public GameObject Prefab;
	private void Awake() {
		GameObject ga = (GameObject) Instantiate(Prefab);
		ga.transform.parent = this.transform;
		ga.transform.localPosition = Vector3.zero;
		ga.transform.localRotation = Quaternion.identity;
	}
}
