/*
 * Shows queued tutorial dialogues one at a time in a box created on first use. ShowDialogue turns
 * an enum name into a TutorialParser and queues it. Update starts RunDialogue only while no
 * dialogue is current, and RunDialogue plays the parser's actions in order through DialogueAction,
 * then slides the box away and restores the game state. Actions that wait for input poll shared
 * flags: YieldForPressNext sets okButton, Update shows Next and reacts to Fire1 once the timer
 * drops to 2, and the press coroutine sets nextButtonPressed. The stored currentTutorialType picks
 * which tutorial aid a Next press closes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Helpers;

public class DialogueBox : SweetMonoBehaviour
{
	/// <summary>
	/// Loaded into timer when a dialogue starts or Next is pressed; Next is handled only once timer
	/// falls to 2, giving a 2-second lockout.
	/// </summary>
	private const float CLICK_TIMER = 4f;

	private static DialogueBox instance;
	
	public UIAnchor BoxAnchor;
	public Transform Box;
	public Transform AvatarPosition;
	public GameObject AvatarSystem;
	public GameObject Owl;
	public TextMesh Text;
	public Camera DialogueCamera;
	public GameObject BGAlphaLayer;
	public GameObject NextButton;
	
	/// <summary>
	/// Holds DialogueInfo objects in arrival order; one is taken only when currentDialogue is null.
	/// </summary>
	private Queue queuedDialogues = new Queue();
	
	/// <summary>
	/// Non-null while RunDialogue runs, which stops Update from starting a second dialogue.
	/// </summary>
	private DialogueInfo currentDialogue = null;
	private GameObject avatarInstance = null;
	private bool nextButtonPressed = false;
	
	private GameObject settingsAnchor;

	private float timer;

	/// <summary>
	/// True while the objective help popup is open; it suppresses the Next button and its input.
	/// </summary>
	private bool helpPopupIsShowing = false;

	/// <summary>
	/// Box height units per wrapped text line, used by ScaleBoxFromLines.
	/// </summary>
	public float SizePerLine = 400f;
	
	public static DialogueBox Instance()
	{
		if(instance == null) 
		{
			instance = CreateInstance();
		}
		return instance;
	}
	
	private static DialogueBox CreateInstance()
	{
		return ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("DialogueBox"))).GetComponent<DialogueBox>();
	}
	
	public static void ShowDialogue(TutorialInvokeTypes dialogue,  float Yposition = 0.5f)
	{
		// The enum member's name is both the parser's input and the stored tutorial type.
		string t = dialogue.ToString();
		
		TutorialParser parser = new TutorialParser(t);
		Instance().EnQueue(new DialogueInfo(parser, Yposition), t);
	}

	public static void ShowDialogue(HintPromptHandler.PromptType dialogue,  float Yposition = 0.5f)
	{
		string t = dialogue.ToString();
		
		TutorialParser parser = new TutorialParser(t);
		Instance().EnQueue(new DialogueInfo(parser, Yposition), t);
	}

	public static string currentTutorialType { get; private set; }

	public void EnQueue(DialogueInfo info, string t)
	{
		// Stores the type with the dialogue; it becomes current when that dialogue starts running.
		info.tutorialType = t;

		queuedDialogues.Enqueue(info);
	}
	
	void Awake()
	{
		settingsAnchor = GameObject.Find("SettingsAnchor");
	}
	
	void Update()
	{
		if(timer > 0f) 
		{
			timer -= Time.deltaTime;
		}

		// Next works only while an action waits for it, no help popup is open and at least 2 of
		// the 4 lockout seconds have passed.
		if (timer <= 2f && !helpPopupIsShowing && okButton) 
		{
			if(!NextButton.activeSelf) 
			{
				NextButton.SetActive(true);
			}
			
			if(Input.GetButtonDown("Fire1"))
			{
				NextButtonPressed();
			}
		}
	
		// Dialogues never overlap: the next one starts only after RunDialogue clears
		// currentDialogue.
		if (queuedDialogues.Count == 0 || currentDialogue != null) {
			return;
		}
		
		DialogueInfo queuedDialogue = (DialogueInfo) queuedDialogues.Dequeue();
		StartCoroutine(RunDialogue(queuedDialogue));
	}
	
	private void NextButtonPressed()
	{
		StartCoroutine(NextButtonClickedWithButtonScale());
	}
	
	/// <summary>
	/// Shrinks the button to 0.8 and back over 0.4 s. It then refills the timer, signals
	/// YieldForPressNext and closes the tutorial aid that matches currentTutorialType, if one is
	/// found.
	/// </summary>
	private IEnumerator NextButtonClickedWithButtonScale()
	{
		TweenScale t = TweenScale.Begin(NextButton, 0.2f, Vector3.one * 0.8f);
		t.method = UITweener.Method.EaseIn;
		
		yield return new WaitForSeconds(0.2f);
		
		t = TweenScale.Begin(NextButton, 0.2f, Vector3.one * 1f);
		t.method = UITweener.Method.EaseOut;
		
		yield return new WaitForSeconds(0.2f);
		
		// Refilling the timer stops Update from handling Fire1 for the next 2 seconds.
		this.timer = CLICK_TIMER;
		
		nextButtonPressed = true;

		if(currentTutorialType == "First_time_level_one_first")
		{
			var aim = FindObjectOfType<AimTutorial>();
			if(aim != null) aim.ShowPressTutorial();
		}

		if(currentTutorialType == "Second_time_flower_pop_introduktion")
		{
			FlowerPopTutorial.CloseMasking();
		}

		if(currentTutorialType == "Third_time_flower_pop_introduktion")
		{
			FlowerPopBonusTutorial tutorial = FindObjectOfType<FlowerPopBonusTutorial>();
			if(tutorial != null)  tutorial.CloseTutorial();
		}

		if(currentTutorialType == "Fourth_time_flower_pop_introduktion")
		{
			FlowerPopBonusTutorial tutorial = FindObjectOfType<FlowerPopBonusTutorial>();
			if(tutorial != null) tutorial.CloseStarTutorial();
		}
	}
	
	/// <summary>
	/// Prepares the box hidden (zero text scale, zero box height, clear backdrop) and waits out any
	/// leading delay. It slides the box in, runs each remaining action to completion, then slides
	/// it out and undoes the setup.
	/// </summary>
	private IEnumerator RunDialogue(DialogueInfo dialogue)
	{
		this.timer = CLICK_TIMER;

		GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
		// The settings control shrinks away only in game_scene, and it is scaled back at the end.
		if(settingsAnchor != null && Application.loadedLevelName == "game_scene") {
			TweenScale.Begin(settingsAnchor, 0.4f, Vector3.zero);
		}
		DialogueCamera.gameObject.SetActive(true);

		currentDialogue = dialogue;
		currentTutorialType = dialogue.tutorialType;

		BGAlphaLayer.collider.enabled = true;
		
		TutorialParser parser = dialogue.parser;
		Text.transform.localScale = Vector3.zero;

		var scale = this.Box.localScale;
		scale.y = 0;
		Box.localScale = scale;
		NextButton.SetActive(false);
		okButton = false;

		Material m = BGAlphaLayer.renderer.material;
		m.color = Color.clear;

		// A leading DELAY runs before anything is shown; its data is milliseconds, so "1500" waits
		// 1.5 s unless Fire1 is released first.
		if(parser.GetNextDontAdvance().Type == TutorialActionType.DELAY) {
			yield return StartCoroutine(Delay(float.Parse (parser.GetNext().Data)/1000));
		}

		// A first action of RUNVISUAL with data mask starts without being awaited, so it shows
		// while the box slides in; it also keeps the dark backdrop off.
		bool willMask = WillMask(parser);
		if(willMask) {
			StartCoroutine(DialogueAction(parser.GetNext()));
		}

		// The backdrop also stays clear if any Maskable exists in the scene.
		bool showDarkAlpha = !willMask && FindObjectOfType<Maskable>() == null;
		Color toColor = new Color(0,0,0,0.7f);

		// Not awaited: the slide-in runs alongside the first actions.
		StartCoroutine(InitialShow(m, toColor, showDarkAlpha, dialogue));

		while (!parser.IsFinished()) 
		{
			TutorialAction ta = parser.GetNext();
			yield return StartCoroutine(DialogueAction(ta));
		}

		// The slide-out takes about 0.5 s because t grows by 2 per second. Each frame moves the
		// anchor a fraction t of the remaining way to -0.5, and the backdrop fades at twice that
		// rate.
		float t = 0;
		while(t < 1) 
		{
			t += Time.deltaTime * 2;
			BoxAnchor.relativeOffset.y = Mathf.Lerp(BoxAnchor.relativeOffset.y, -0.5f, t);

			m.color = Color.Lerp(m.color, Color.clear, t * 2);
			yield return null;
		}

		DialogueCamera.gameObject.SetActive(false);
		currentDialogue = null;
		BGAlphaLayer.collider.enabled = false;

		// Removes the avatar or owl created by an AVATAR action.
		if(avatarInstance) {
			Destroy(avatarInstance);
		}

		GameStateContainer.currentState = GameState.RUNNING;

		if(settingsAnchor != null && Application.loadedLevelName == "game_scene") {
			TweenScale.Begin(settingsAnchor, 0.2f, Vector3.one);
		}

	}

	/// <summary>
	/// Runs about 0.67 s. Each frame eases the anchor toward the dialogue's Yposition by fraction
	/// t, reaching it when t hits 1; the backdrop reaches 0.7-alpha black by t = 0.5.
	/// </summary>
	private IEnumerator InitialShow(Material m, Color toColor, bool showDarkAlpha, DialogueInfo dialogue)
	{
		float t = 0;
		while(t < 1) 
		{
			t += Time.deltaTime * 1.5f;

			BoxAnchor.relativeOffset.y = Mathf.Lerp(BoxAnchor.relativeOffset.y, dialogue.Yposition, t);
			
			if(showDarkAlpha) 
			{
				m.color = Color.Lerp(m.color, toColor, t * 2);
			}
			yield return null;
		}
	}

	private IEnumerator ScaleBoxFromLines(int lines)
	{
		// Height grows with line count: with SizePerLine 400 and 3 lines it is 400 * 3 + 50 =
		// 1250.
		Vector3 toScale = new Vector3(Box.localScale.x, SizePerLine * lines + 50, Box.localScale.z);
		float t = 0;
		while(t < 1) 
		{
			t += Time.deltaTime * 3;
			Box.localScale = Vector3.Lerp(Box.localScale, toScale, t);
			yield return null;
		}

		// Placed only after the roughly 0.33 s resize; for 3 lines the button goes to y = -600 -
		// 100 = -700.
		NextButton.transform.localPosition = new Vector3(0, -(SizePerLine * lines / 2) - 100, 0);
	}
	
	/// <summary>
	/// Shrinks any visible text over 0.2 s and swaps in the wrapped text. It starts the box resize
	/// without waiting, then grows the text back over about 0.4 s.
	/// </summary>
	private IEnumerator SetText(string text)
	{
		float t = 0;
		//Delayed hide.
		if(Text.transform.localScale != Vector3.zero)
		{
			while(t < 1) 
			{
				t += Time.deltaTime * 5;
				Text.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
				yield return null;
			}
		}

		t = 0;
		string textFinal = TextHelper.Wrap(text, 30);
		Text.text = textFinal;
		// Line count is newlines plus one, so unwrapped text counts as one line.
		int lines = textFinal.Count(f => f == '\n') + 1;

		StartCoroutine(ScaleBoxFromLines(lines));

		while(t < 1) {
			t += Time.deltaTime * 2.5f;
			Text.transform.localScale = Vector3.Lerp(Text.transform.localScale, Vector3.one, t);
			yield return null;
		}
	}
	
	#region Action_Parser_Methods
	/// <summary>
	/// Waits the given seconds, or ends early on a Fire1 release; with 0 seconds the division makes
	/// t infinite and the wait ends after one frame.
	/// </summary>
	private IEnumerator Delay(float seconds)
	{
		float t = 0;
		while(t < 1) 
		{
			if(Input.GetButtonUp("Fire1")) 
			{
				break;
			}
			t += Time.deltaTime/seconds;
			yield return null;
		}
	}
	
	/// <summary>
	/// Counts Fire1 presses, at most one per frame, until taps is reached; a count of 0 or less
	/// returns without waiting a frame.
	/// </summary>
	private IEnumerator YieldForTaps(int taps)
	{
		int tapCount = 0;
		while(true)
		{
			if(Input.GetButtonDown("Fire1")) 
			{
				tapCount++;
			}
			
			if (tapCount >= taps)
			{
				break;
			}
			yield return null;
		}
		
	}
	
	/// <summary>
	/// Ends when a held press has moved horizontally past length screen pixels from where it began.
	/// A negative length needs a leftward drag, a positive one a rightward drag. The main camera is
	/// read once; if it is null, the wait ends at once.
	/// </summary>
	private IEnumerator YieldForSwipe(int length)
	{
		Camera cam = Camera.main;
		Vector3 startPos = Vector3.zero;
		Vector3 curPos = Vector3.zero;
		while (cam != null) 
		{	
			yield return null;
			
			if(Input.GetButtonDown("Fire1")) 
			{
				startPos = Input.mousePosition;
			}
			
			if(Input.GetButton("Fire1")) 
			{
				curPos = Input.mousePosition;
				float curLength = curPos.x - startPos.x;
				
				if((length < 0 && curLength < length) || (length > 0 && curLength > length)) 
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Waits until a ray of up to 300 units from the main cannon, along its negative up axis, hits
	/// an object named targetName, or one whose direct child has that name, with (Clone) stripped.
	/// The state is TUTORIAL_RUNNING_SWIPE only during the wait; without LevelData on Map it ends
	/// at once.
	/// </summary>
	private IEnumerator YieldForTargetObject(string targetName)
	{
		LevelData levelData = GameObject.Find("Map").GetComponent<LevelData>();
		if (levelData)
		{
			GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
			Transform cannon = levelData.mainCannon.transform;
			bool pointingAtTarget = false;
			while (!pointingAtTarget)
			{
				yield return null;
				RaycastHit hitInfo = new RaycastHit();
				if (Physics.Raycast(cannon.position, -cannon.up, out hitInfo, 300f)) 
				{
					if(hitInfo.collider.name.Replace("(Clone)", string.Empty) == targetName)
					{
						pointingAtTarget = true;
						break;
					} 
					else 
					{
						foreach(Transform t in hitInfo.collider.transform) 
						{
							if(t.name.Replace("(Clone)", string.Empty) == targetName) 
							{
								pointingAtTarget = true;
								break;
							}
						}
					}
					
					
				}
			}
			GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
			
		}
	}
	
	/// <summary>
	/// "me" builds the avatar rig with spinning off, and "owl" copies the owl prefab. The copy is
	/// parented to AvatarPosition, rescaled a frame later (1.6 for the owl), and all its renderers
	/// move to the GUI layer.
	/// </summary>
	private IEnumerator SetAvatar(string avt)
	{
		if(avt != null && avt != "none")
		{
			switch (avt) 
			{
			case "me":
				avatarInstance = (GameObject)UnityEngine.Object.Instantiate(AvatarSystem);
				Avatar a = avatarInstance.GetComponent<Avatar>();
				a.allowSpin = false;
				a.SetupAnimators();
				break;
			case "owl":
				avatarInstance = (GameObject)UnityEngine.Object.Instantiate(Owl);
				break;
			}
			
			avatarInstance.transform.parent = AvatarPosition;
			avatarInstance.transform.localPosition = Vector3.zero;
			avatarInstance.transform.localRotation = Quaternion.identity;
			
			yield return null;
			
			avatarInstance.transform.localScale = Vector3.one;
			if(avt == "owl") {
				avatarInstance.transform.localScale = Vector3.one * 1.6f;
			}
			
			Renderer[] rs = avatarInstance.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in rs) 
			{
				r.gameObject.layer = LayerMask.NameToLayer("GUI");
			}
			
		}
	}
	
	/// <summary>
	/// An Avatar rig gets the name as an animation; other instances, such as the owl, get it as an
	/// Animator trigger.
	/// </summary>
	private IEnumerator SetAnimation(string animationName)
	{
		if(avatarInstance != null) {
			Avatar avtSys = avatarInstance.GetComponent<Avatar>();
			if(avtSys) 
			{
				avtSys.SetAnimation(animationName, false, true);
			} 
			else 
			{
				avatarInstance.GetComponentInChildren<Animator>().SetTrigger(animationName);
			}
			
		}
		yield return null;
	}
	
	/// <summary>
	/// Highlight the objects with the specified name, will highlight over all levels so be carefull with names.
	/// </summary>
	/// <returns>The highlight.</returns>
	/// <param name="name">String.</param>
	private IEnumerator Highlight(string name)
	{
		// The list is taken before the one-frame wait, so objects destroyed in that frame compare
		// equal to null and are skipped.
		GameObject[] objects = (GameObject[])FindObjectsOfType(typeof(GameObject));
		yield return null;
		
		foreach(GameObject go in objects) 
		{
			if(go == null) continue;

			string goName = go.name.Replace("(Clone)", string.Empty);
			if(goName == name) 
			{
				GameObject highlight = (GameObject)Instantiate(GameLibrary.GetObject("TutorialHighlight"), go.transform.position, Quaternion.identity);
				highlight.transform.parent = go.transform;
			}
		}
	}
	
	/// <summary>
	/// "yes" pauses and "no" returns to TUTORIAL_RUNNING; any other value leaves the state as it
	/// is.
	/// </summary>
	private IEnumerator Pause(string pause)
	{
		switch (pause)
		{
		case "yes":
			GameStateContainer.currentState = GameState.PAUSED;
			break;
		case "no":
			GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
			break;
		}
		yield return null;
	}
	
	/// <summary>
	/// Starts every VisualTutorialAid whose Name matches and hides the backdrop for it; EndVisual
	/// reverses both.
	/// </summary>
	private IEnumerator RunVisual(string name)
	{
		foreach(VisualTutorialAid vta in FindObjectsOfType<VisualTutorialAid>())
		{
			if(vta.Name == name) 
			{
				vta.Init();
				BGAlphaLayer.SetActive(false);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Shows the objective help after the parsed delay. Only the exact string "0" (not "0.0") waits
	/// for the popup to close, with the dialogue camera off and Next suppressed. It then refills
	/// the lockout timer and, on level index 1, starts the aim tutorial.
	/// </summary>
	private IEnumerator RunObjectivesHelp(string delay)
	{
		if(LevelData.MainHUD != null)
		{
			LevelData.MainHUD.ShowObjectiveHelp(float.Parse(delay));
			if(delay == "0")
			{
				helpPopupIsShowing = true;
				DialogueCamera.gameObject.SetActive(false);
				
				LevelHelpPopup lhp = LevelData.MainHUD.levelHelpGUI.GetComponent<LevelHelpPopup>();
				while(lhp.ObjectivePopup.activeSelf)
				{
					yield return null;
				}
				
				DialogueCamera.gameObject.SetActive(true);
				
				timer = CLICK_TIMER;
				helpPopupIsShowing = false;
				if(LevelData.MainHUD.currentLevelIndex == 1)
				{
					AimTutorial aim = FindObjectOfType<AimTutorial>();
					if(aim != null)
						aim.StartTutorial();
				}
			}
		}
	}

	
	private IEnumerator EndVisual(string name) 
	{
		foreach(VisualTutorialAid vta in FindObjectsOfType<VisualTutorialAid>())
		{
			if(vta.Name == name) 
			{
				vta.End();
				BGAlphaLayer.SetActive(true);
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// Setting okButton lets Update show and handle Next; the wait ends when the press coroutine
	/// sets nextButtonPressed.
	/// </summary>
	private IEnumerator YieldForPressNext() 
	{
		okButton = true;
		nextButtonPressed = false;
		
		while(!nextButtonPressed) 
		{
			yield return null;
		}
		
		NextButton.SetActive(false);
		okButton = false;
	}
	#endregion

	/// <summary>
	/// Maps each parsed action to its handler and waits for it. TEXT and DEVICE look up a localized
	/// string by key, FormattedText shows its data as is, PC does nothing, and DELAY data is
	/// milliseconds.
	/// </summary>
	private IEnumerator DialogueAction(TutorialAction ta)
	{
		switch (ta.Type) 
		{
		case TutorialActionType.TEXT:
			yield return StartCoroutine(SetText(TextResource.GetString(ta.Data)));
			yield return null;
			break;
		case TutorialActionType.FormattedText:
			yield return StartCoroutine(SetText(ta.Data));
			yield return null;
			break;
		case TutorialActionType.DELAY:
			yield return StartCoroutine(Delay(float.Parse (ta.Data)/1000));
			break;
		case TutorialActionType.TAP:
			yield return StartCoroutine(YieldForTaps(int.Parse(ta.Data)));
			break;
		case TutorialActionType.SWIPE:
			yield return StartCoroutine(YieldForSwipe(int.Parse(ta.Data)));
			break;
		case TutorialActionType.TARGET:
			yield return StartCoroutine(YieldForTargetObject(ta.Data));
			break;
		case TutorialActionType.AVATAR:
			yield return StartCoroutine(SetAvatar(ta.Data));
			break;
		case TutorialActionType.ANIMATION:
			yield return StartCoroutine(SetAnimation(ta.Data));
			break;
		case TutorialActionType.HIGHLIGHT:
			yield return StartCoroutine(Highlight(ta.Data));
			break;
		case TutorialActionType.PAUSE:
			yield return StartCoroutine(Pause(ta.Data));
			break;
		case TutorialActionType.RUNVISUAL:
			yield return StartCoroutine(RunVisual(ta.Data));
			break;
		case TutorialActionType.ENDVISUAL:
			yield return StartCoroutine(EndVisual(ta.Data));
			break;
		case TutorialActionType.PRESS_NEXT:
			yield return StartCoroutine(YieldForPressNext());
			break;
		case TutorialActionType.SHOW_OBJECTIVE_HELP:
			yield return StartCoroutine(RunObjectivesHelp(ta.Data));
			break;
		case TutorialActionType.PC:
			break;
		case TutorialActionType.DEVICE:
			yield return StartCoroutine(SetText(TextResource.GetString(ta.Data)));
			break;

		}
	}

	/// <summary>
	/// Peeks without consuming, so RunDialogue can still take the mask action with GetNext.
	/// </summary>
	private bool WillMask(TutorialParser parser)
	{
		return parser.GetNextDontAdvance().Type == TutorialActionType.RUNVISUAL && parser.GetNextDontAdvance().Data == "mask";
	}

	/// <summary>
	/// Set by YieldForPressNext while it waits for Next; cleared when the press arrives or a
	/// dialogue starts.
	/// </summary>
	public bool okButton
	{
		get;
		set;
	}
}

/// <summary>
/// Pairs a parser with the box's target anchor height; EnQueue fills in tutorialType.
/// </summary>
public class DialogueInfo
{
	public TutorialParser parser;
	public float Yposition;
	public string tutorialType;
	
	public DialogueInfo(TutorialParser _parser, float _Yposition)
	{
		parser = _parser;
		Yposition = _Yposition;
	}
}
