using Assets.Cysavan.AdventureFramework.Slot;

using System.Collections;
using UnityEngine;

/// <summary>
/// Drives the dream machine slot screen. Start registers the instance in the static CurrentMachine
/// and sets up three reels. A button press checks pause state, cooldown, any pending slot result
/// and dust, then spins SlotManager.currentSlot and the reels. Outcomes arrive through ShowWin,
/// ShowLose and AnnounceWin, which play effects, show a prize object loaded from Resources, and set
/// a cooldown. Every frame, Update eases a 0–1 dust fraction toward its target; that fraction sets
/// the smoke height and the blend-shape weights. The prize object is torn down on the next press or
/// when the component is disabled.
/// </summary>
public class DreamMachine : SweetMonoBehaviour
{
	/// <summary>
	/// Set in Start to the most recent machine, so other code can reach the active machine.
	/// </summary>
	public static DreamMachine CurrentMachine;
	
	public BlendShapeControl[] shapes;
	public Transform smoke;
	
	public MachineReel[] reels;
	
	public GameObject owl;
	
	public Avatar avatarSystem;
	
	public TutorialPopup winMessage;
	
	public OutOfFlowerdustPopup OutOfFlowerDustPopup;
	
	public GameObject[] canSpinEffects;
	public GameObject[] canSpinObjects;
	public GameObject[] cantSpinObjects;
	
	public Material CanSpinMaterial;
	public Material CantSpinMaterial;
	
	public Renderer ButtonRenderer;
	
	public ParticleSystem clickEffect;
	
	/// <summary>
	/// Stops DestroyCurrentWinObject from running twice at once.
	/// </summary>
	bool isDestroyingCurrentWinObject = false;
	
	private float smokeBottomPosition;
	/// <summary>
	/// Current and target dust fraction, from 0 to 1 when TotalDust stays within MAX_TOTALDUST.
	/// currentPosition follows targetPosition in Update.
	/// </summary>
	private float currentPosition;
	private float targetPosition;
	/// <summary>
	/// Seconds left before another spin is accepted. Update counts it down, and spins and results
	/// set it.
	/// </summary>
	public float spinCooldown;
	
	public GameObject winEffect;
	public GameObject loseEffect;
	
	GameObject currentWinObject;
	IWinnableItem currentWinItem;
	public GameObject winObjectContainer;
	
	public Transform[] spinEffectPositions;

	public GameObject FailToggleFx;

	void Start()
	{
		CurrentMachine = this;
		// The smoke's starting y minus 0.9 is its empty-dust height. Update adds the dust fraction
		// on top. For example, a start y of 2.0 puts empty dust at 1.1 and half dust at 1.6.
		smokeBottomPosition = smoke.localPosition.y - 0.9f;
		
		SetDust();
		
		// Sets up exactly three reels with the same arguments, so reels needs at least three
		// entries.
		for(int i = 0; i < 3; ++i)
		{		
			reels[i].SetupReel(1, 2, 3, 6, 9);
		}
	}
	
	void ButtonPressed(GameObject go)
	{
		if(GameStateContainer.currentState == GameState.PAUSED)
		{
			return;
		}
		
		// lastResult not being null means the previous spin's result is still pending, so a press
		// during that time only plays a refusal sound.
		if(spinCooldown > 0 || SlotManager.currentSlot.lastResult != null)
		{
			AudioManager.Instance.PlaySound("Click w. No Spins Left");
			return;
		}

		// Press feedback: the button shrinks to 7.15 and ResetScale brings it back to 8 after 0.2
		// s. This happens even if the press then fails the dust check.
		TweenScale tween = TweenScale.Begin(go, 0.2f, Vector3.one * 7.15f);
		tween.method = UITweener.Method.EaseIn;
		
		StartCoroutine(ResetScale(go, 0.2f));
		
		// Any prize still on show from the last win is cleared before the dust check, so it goes
		// away even when the spin is refused.
		if(currentWinObject != null)
		{
			StartCoroutine(DestroyCurrentWinObject());	
		}
		
		if(FlowerDustManager.Instance.TotalDust < SlotManager.SPIN_COST)
		{
			AudioManager.Instance.PlaySound("Click w. No Spins Left");
			
			// A user at level 9 who is out of dust is sent straight to the world scene. Everyone
			// else gets the out-of-dust popup.
			if (AdventureFrameworkGrandWizard.Instance.user != null && AdventureFrameworkGrandWizard.Instance.user.CurrentLevel == 9)
			{
				GoPlay();
			}
			else
			{
				OutOfFlowerDustPopup.Open();	
			}
			return;
		}
		
		// Pausing makes later presses return at the first check until the state changes again.
		// OkToPopHistory is set to false for the length of the spin.
		GameStateContainer.currentState = GameState.PAUSED;
		
		History.Instance.OkToPopHistory = false;
		
		clickEffect.Play();
		
		MetricsManager.MetaSpin();
		
		AudioManager.Instance.PlaySound("Stop spinner");
		AudioManager.Instance.PlaySound("Swipe Left");
		
		SlotManager.currentSlot.Spin();
		
		spinCooldown = 3.5f;
		
	
		// Reel start delays are staggered by index: 0, 0.15 and 0.3 s.
		for(int i = 0; i < 3; ++i)
		{		
			reels[i].Spin(i * 0.15f);	
		}
	}
	
	public IEnumerator ResetScale(GameObject go, float time)
	{
		yield return new WaitForSeconds(time);
	
		TweenScale t = TweenScale.Begin(go, 0.2f, Vector3.one * 8f);
		t.method = UITweener.Method.EaseOut;
	}
	
	void GoPlay()
	{
		FadeManager.FadeOut();
		
		Application.LoadLevelAsync("world");
	}
	
	/// <summary>
	/// Does nothing while the object is inactive. Otherwise it plays the owl and avatar celebration
	/// and shows the message if there is one. It also schedules a return to the world scene after
	/// 3.75 s for a level-9 user who can no longer afford a spin.
	/// </summary>
	public void AnnounceWin(string wonString)
	{
		if(!this.gameObject.activeSelf)
		{
		    return;
		}
		
		StartCoroutine(setOwlAnimation("Happy1", 0));
		
		avatarSystem.SetAnimation("Excited", false, true);
		// Setting the animation may move the avatar's children, so each child is put back at the
		// origin.
		foreach(Transform t in avatarSystem.transform)
		{
			t.localPosition = Vector3.zero;	
		}

        if (!string.IsNullOrEmpty(wonString))
        {
            owlMessage(wonString);
        }

        if (FlowerDustManager.Instance.TotalDust < SlotManager.SPIN_COST && AdventureFrameworkGrandWizard.Instance.user != null && AdventureFrameworkGrandWizard.Instance.user.CurrentLevel == 9)
		{
			Invoke("GoPlay", 3.75f);
		}
	}
	
	/// <summary>
	/// Builds a one-shot tutorial script that shows the message in a medium chat box with no
	/// avatar, waits for one tap, then delays 1500. It is run through the winMessage popup.
	/// </summary>
	void owlMessage(string message)
	{
		winMessage.tutorialType = TutorialInvokeTypes.DreamMachine_Win;
		
		var actions = new System.Collections.Generic.List<TutorialAction>();
		
		actions.Add(new TutorialAction(TutorialActionType.AVATAR, "none"));
        actions.Add(new TutorialAction(TutorialActionType.CHATBOX, "medium"));
		
		actions.Add(new TutorialAction(TutorialActionType.FormattedText, message));
		
		actions.Add(new TutorialAction(TutorialActionType.TAP, "" + 1));
		
		actions.Add(new TutorialAction(TutorialActionType.DELAY, "1500"));

        TutorialParser parser = new TutorialParser(actions);

        winMessage.oneShot = true;
		winMessage.RunCustomText(parser, false);
	}
	
	/// <summary>
	/// Re-reads dust each time the machine is enabled, so the smoke and button match the current
	/// total without animating.
	/// </summary>
	public void OnEnable()
	{
		SetDust();
	}
	
	IEnumerator setOwlAnimation(string animationName, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		foreach(Animator anim in owl.GetComponents<Animator>())
		{
			anim.SetTrigger(animationName);
		}
	}
	
	/// <summary>
	/// Loads the prize prefab from winItem.ResourcePath and parents it under the container, which
	/// has had its rotation reset. The prefab is kept inactive until startWinEffect shows it. Scale
	/// is added to the prefab's own local scale, not assigned. Only the last call's object is
	/// tracked.
	/// </summary>
	public void ShowWin(IWinnableItem winItem)
	{
		if(!this.gameObject.activeSelf)
		{
			return;
		}
		
		winObjectContainer.transform.localRotation = Quaternion.identity;
		
		currentWinItem = winItem;
		currentWinObject = (GameObject)Instantiate(Resources.Load(winItem.ResourcePath));
		currentWinObject.SetActive(false);
		
		currentWinObject.transform.parent = winObjectContainer.transform;
		
		currentWinObject.transform.localPosition = winItem.Offset;
		currentWinObject.transform.localRotation = winItem.Rotation;
		currentWinObject.transform.localScale += winItem.Scale;
		
		// A 1.5 s cooldown after a win, shorter than the 3.5 s set when the spin starts.
		spinCooldown = 1.5f;

		StartCoroutine(ToggleEffect(winEffect, 0f, true));
		
		StartCoroutine(startWinEffect(currentWinObject));

		AudioManager.Instance.PlaySoundDelayed("Nutz Bonus", 0.25f);
	}
	
	public void ShowLose()
	{
		if(!this.gameObject.activeSelf)
		{
			return;
		}
		
		AudioManager.Instance.PlaySound("Stop without win");
		
		avatarSystem.SetAnimation("Sad", false, true);
		foreach(Transform t in avatarSystem.transform)
		{
			t.localPosition = Vector3.zero;	
		}
		
		spinCooldown = 1.5f;
		
		StartCoroutine(ToggleEffect(loseEffect, 0f, true));

		// Hides FailToggleFx for the same 1.5 s as the cooldown and then shows it again.
		StartCoroutine(HideMachineEffects(spinCooldown));
	}

	IEnumerator HideMachineEffects(float time)
	{
		FailToggleFx.SetActive(false);
		yield return new WaitForSeconds(time);
		FailToggleFx.SetActive(true);
	}
	
	/// <summary>
	/// After 0.5 s the container bounces from zero to unit scale, and the prize is switched on as
	/// it starts to grow.
	/// </summary>
	IEnumerator startWinEffect(GameObject winObject)
	{
		yield return new WaitForSeconds(0.5f);
		
		TweenScale tween = TweenScale.Begin(winObjectContainer, 0.3f, Vector3.one);

		tween.method = UITweener.Method.BounceIn;
		tween.from = Vector3.zero;
		
		winObject.SetActive(true);

	}
	
	/// <summary>
	/// Always activates fx. With state true it restarts every child tweener and plays every
	/// particle system. With state false it only stops the particles; tweens are left alone and the
	/// object stays active.
	/// </summary>
	IEnumerator ToggleEffect(GameObject fx, float delay, bool state)
	{
		yield return new WaitForSeconds(delay);
		
		if(!fx.activeSelf)
		{
			fx.SetActive(true);	
		}
		
		foreach(UITweener tween in fx.GetComponentsInChildren<UITweener>())
		{
			if(state)
			{
				tween.Reset();
				tween.enabled = true;
			}
		}
		
		foreach(ParticleSystem p in fx.GetComponentsInChildren<ParticleSystem>())
		{
			if(state)
			{	
				p.Play(true);
			}
			else
			{
				p.Stop(true);
			}
		}
	}
	
	void Update()
	{
		if(spinCooldown > 0)
		{
			spinCooldown -= Time.deltaTime;
		}
		
		// Moves 5% of the remaining distance each frame, so how fast the smoke settles depends on
		// frame rate.
		currentPosition = Mathf.Lerp(currentPosition, targetPosition, 0.05f);
		
		smoke.localPosition = new Vector3(smoke.localPosition.x,  smokeBottomPosition + currentPosition, smoke.localPosition.z);	
		
		updateShapes();
		
		// Only a prize that is visible and marked Rotate spins, at 75 degrees per second around
		// the container's up axis.
		if(currentWinObject != null && currentWinObject.activeSelf && currentWinItem != null && currentWinItem.Rotate)
		{
			winObjectContainer.transform.Rotate(Vector3.up, 75 * Time.deltaTime);
		}
	}
	
	void updateShapes()
	{
		foreach(BlendShapeControl shape in shapes)
		{
			foreach(BlendShapeTarget t in shape.blendShapes)
			{
				// Blend weight is the reverse of the fill level: 1 at empty dust and 0 at full.
				t.weight = 1 - currentPosition;	
			}
		}
	}
	
	public void SetDust()
	{	
		// Snaps both values, so the smoke jumps to the new level without easing.
		currentPosition = targetPosition = FlowerDustManager.Instance.TotalDust / (float)FlowerDustManager.MAX_TOTALDUST;
		
		SetCanSpinEffectsIfDust();
	}
	
	void SetCanSpinEffectsIfDust()
	{
		// Spin effects and the can-spin button material are shown from 1000 dust upward. Below
		// that, the cant-spin objects and material are used.
		if(FlowerDustManager.Instance.TotalDust > 999)
		{
			foreach(GameObject effect in canSpinEffects)
			{
				foreach(ParticleSystem particle in effect.GetComponentsInChildren<ParticleSystem>())
				{
					particle.Play();	
				}
			}	
			
			foreach(GameObject obj in canSpinObjects)
			{
				obj.SetActive(true);	
			}
			
			foreach(GameObject obj in cantSpinObjects)
			{
				obj.SetActive(false);	
			}
			
			ButtonRenderer.material = CanSpinMaterial;
		}
		else
		{
			foreach(GameObject effect in canSpinEffects)
			{
				foreach(ParticleSystem particle in effect.GetComponentsInChildren<ParticleSystem>())
				{
					particle.Stop();	
				}
			}
			
			foreach(GameObject obj in canSpinObjects)
			{
				obj.SetActive(false);	
			}
			
			foreach(GameObject obj in cantSpinObjects)
			{
				obj.SetActive(true);	
			}
			
			ButtonRenderer.material = CantSpinMaterial;
		}
	}
	
	/// <summary>
	/// Animates the smoke toward the level after adding amount, without changing TotalDust itself.
	/// For example, 2000 dust and an amount of -1000 give a target of 1000 / MAX_TOTALDUST. The
	/// effect toggle that follows still reads the current TotalDust, not this pending value.
	/// </summary>
	public void ChangeDust(int amount)
	{
		float dust = Mathf.Clamp(FlowerDustManager.Instance.TotalDust + amount, 0, FlowerDustManager.MAX_TOTALDUST);
		
		targetPosition = dust / FlowerDustManager.MAX_TOTALDUST;
		
		SetCanSpinEffectsIfDust();
	}
	
	void OnDisable()
	{		
		if (currentWinObject != null)
		{
			Destroy(currentWinObject);
		}
		
		// Clears the guard in case a destroy coroutine was stopped when the object was
		// deactivated. Otherwise later wins could never be cleared.
		isDestroyingCurrentWinObject = false;
		
		foreach(MachineReel reel in reels)
		{
			reel.HideIcon();		
		}
		
		if(loseEffect == null) return;
		
		foreach(UITweener tween in loseEffect.GetComponentsInChildren<UITweener>())
		{
			tween.Reset();
		}
		
		foreach(ParticleSystem particle in loseEffect.GetComponentsInChildren<ParticleSystem>())
		{
			particle.Stop(true);	
		}
	}
	
	/// <summary>
	/// Runs the prize teardown. It hides the reel icons, stops the win particles after 0.5 s, and
	/// shrinks the container to zero over 0.3 s. After one second it restores unit scale for the
	/// next win and destroys the object.
	/// </summary>
	IEnumerator DestroyCurrentWinObject()
	{
		if(isDestroyingCurrentWinObject)
		{
			yield break;
		}
		
		isDestroyingCurrentWinObject = true;
		
		foreach(MachineReel reel in reels)
		{
			reel.HideIcon();
		}
		
		StartCoroutine(ToggleEffect(winEffect, 0.5f, false));
		
		TweenScale tweenWinOut = TweenScale.Begin(winObjectContainer, 0.3f, Vector3.zero);
		tweenWinOut.method = UITweener.Method.EaseIn;
		tweenWinOut.from = Vector3.one;
		
		yield return new WaitForSeconds(1f);
		
		winObjectContainer.transform.localScale = new Vector3(1f, 1f, 1f);
		
		Destroy(currentWinObject);
		currentWinObject = null;
		
		currentWinItem = null;
		
		isDestroyingCurrentWinObject = false;
	}
}
