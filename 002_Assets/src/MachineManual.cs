/*
 * Slides a manual book out and back by playing child tweeners of the extract or retract tween
 * group. Extract and Retract push and pop this object as a popup on the shared History stack, and
 * the extracted flag makes OpenPopup and ClosePopup do nothing when already in that state.
 */
using UnityEngine;

public class MachineManual : SweetMonoBehaviour, IPopup
{
	public bool extracted;
	public GameObject book;
	
	public void Extract()
	{
		var popup = new NavigatePopup(this);
		History.Instance.PushHistory(popup);
	}
	
	public void  Retract()
	{
		History.Instance.PopHistory(null);
	}

	public void OpenPopup()
	{
		
		if (extracted) { return; }
	
		foreach (var tween in GetComponentsInChildren<UITweener>())
		{
			if (tween.name == "DreamMachine_Manual_Icon") { continue; }
			if (tween.tweenGroup != (int)TweenNames.MachineManualExtract) { continue; }

			// Sampling at 0 and resetting rewinds each tween so it replays from its start.
			tween.Sample(0, false);
			tween.Reset();
			tween.Play(true);
		}
		
		extracted = true;
		book.collider.enabled = false;
	}

	public void ClosePopup()
	{
		
		if (!extracted) { return; }

		foreach (var tween in GetComponentsInChildren<UITweener>())
		{
			if (tween.tweenGroup != (int)TweenNames.MachineManualRetract) { continue; }

			tween.Sample(0, false);
			tween.Reset();
			tween.Play(true);
		}
		
		extracted = false;
		book.collider.enabled = true;
	}
}
