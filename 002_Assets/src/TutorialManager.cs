/*
 * Persistent singleton that owns the shared tutorial speech bubble, its text and its anchor, and
 * hands them to TutorialPopup instances through static getters. RunOneSmallBubble builds a short
 * action list in code and runs it on a new popup, while RunTutorial starts a popup already in the
 * scene. The manager also relays peg hits to one optional listener and hides the bubble when a new
 * level loads.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Cysavan.AdventureFramework.i18n;

/*
 * This class handles either scripted or 'on-use' type tutorials.
 * 
 * On-use tutorials:
 * - RunOneSmallBubble() will show a single bubble with minimum fuss.
 * 
 * Scripted tutorials are types such as First_time_complete_level_eight 
 * (npc comes in and says stuff)
 * */
public class TutorialManager : SweetMonoBehaviour
{			
	/// <summary>
	/// These are the bubble scales TutorialPopup picks for the chatbox sizes small, medium and
	/// large.
	/// </summary>
	public static Vector3 smallSize = new Vector3(12.6f, 5.88f, 14f);
	public static Vector3 mediumSize = new Vector3(12.6f, 10.08f, 14f);
	public static Vector3 largeSize = new Vector3(16.8f, 15.96f, 14f);

	public GameObject tutorialBubble;
	public BubbleText bubbleText;
	public UIAnchor bubbleAnchor;
		
	public static Camera tutorialCamera;
		
	private static TutorialManager instance;
	private PegHitListener pegHitListener;
		
	public void RunOneSmallBubble(Vector3 position, float delay, string text, bool tap = false, GameState state = GameState.TUTORIAL_RUNNING) {
		List<TutorialAction> actions = new List<TutorialAction>();
		actions.Add(new TutorialAction(TutorialActionType.AVATAR, "none"));
		actions.Add(new TutorialAction(TutorialActionType.CHATBOX, "small"));
		actions.Add(new TutorialAction(TutorialActionType.FormattedText, text));
		// TutorialPopup divides this by 1000, so a delay of 2000 waits about two seconds unless
		// Fire1 is released earlier.
		actions.Add(new TutorialAction(TutorialActionType.DELAY, "" + delay));

		if(tap) {
			actions.Add(new TutorialAction(TutorialActionType.TAP, "1"));
		}
					
		TutorialParser parser = new TutorialParser(actions);
					
		TutorialPopup popup = new GameObject("OneSmallBubble").AddComponent<TutorialPopup>();
		popup.transform.position = position;
		popup.oneShot = true;
		popup.useEmbeddedAvatar = true;
		popup.lerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		popup.tutorialType = TutorialInvokeTypes.Custom;
			
		popup.RunCustomText(parser);
		// RunTutorial waits a frame and then keeps waiting while the state is a tutorial or paused
		// state. Setting RUNNING lets this popup start, and oneShot keeps it from switching to
		// TUTORIAL_RUNNING.
		GameStateContainer.currentState = GameState.RUNNING;
	}
		
	private void Awake()
	{
		if(instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
				
		if(tutorialBubble != null) {
			// Zero scale is how the bubble is hidden; HideBubble and ShowBubble test and animate
			// this scale.
			tutorialBubble.transform.localScale = Vector3.zero;
		}
				
		instance = this;
		DontDestroyOnLoad(gameObject);
		tutorialCamera = transform.GetComponentInChildren<Camera>();
	}

	public static TutorialManager Instance {
		get
		{
			// Creates a bare manager when none exists; its bubble, text and anchor fields are then
			// unset.
			return instance ?? (instance = new GameObject().AddComponent<TutorialManager>());
		}
	}
		
	public TutorialPopup RunTutorial(TutorialInvokeTypes type) {
		// Starts the first scene popup of the given type, or returns null when none matches.
		Object[] popups = FindObjectsOfType(typeof(TutorialPopup));
		foreach(TutorialPopup popup in popups) {
			if(popup.tutorialType == type) {
				popup.Init();
				return popup;
			}
		}
		
		return null;
	}
		
	// This is called because the tutorial manager is persistent, and so we need to
	// reset the tutorial bubble if ever we go somewhere else
	private void OnLevelWasLoaded()
	{
		tutorialBubble.transform.localScale = Vector3.zero;
		bubbleText.StopAllCoroutines();
		if(bubbleText.text != null) {
			bubbleText.text.text = "";
		}
	}

	// For specialised tutorial handling
	public void SetPegHitListener(PegHitListener phl)
	{
		pegHitListener = phl;
	}

	public void PegWasHit(IPeg peg)
	{
		if(pegHitListener != null) {
			pegHitListener.Check(peg);
		}
	}
		
	public void ForceClose()
	{
		tutorialBubble.transform.localScale = Vector3.zero;
	}
	
	public static GameObject GetBubble()
	{
		return Instance.tutorialBubble;
	}
	
	public static UIAnchor GetAnchor()
	{
		return Instance.bubbleAnchor;
	}
	
	public static BubbleText GetBubbleText()
	{
		return Instance.bubbleText;
	}
}
