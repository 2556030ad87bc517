/*
 * Pulses the Objective object's Glow sprite while this aid is active. End stops the loop and sets
 * the alpha to 0.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.Extensions;

public class HighlightObjectiveLabel : VisualTutorialAid
{
	UISprite objSprite;
	
	public override string Name
	{
        get
        {
            return "highlightobjective";
        }
	}

	public override void Init()
	{
		StartCoroutine(Run());
	}
	
	public override void End()
	{
		StopAllCoroutines();
		if(objSprite != null)
		{
			objSprite.alpha = 0;
		}
	}
	
	private IEnumerator Run()
	{
		objSprite = GameObject.Find("Objective").FindChildByName("Glow").GetComponent<UISprite>();
		
		// A Glow without a UISprite ends the coroutine here, leaving objSprite null, so End skips
		// it.
		if(objSprite == null)
			yield break;
		
		while(true)
		{
			float lerp = 1 + Time.time * 2;
			objSprite.alpha = Mathf.PingPong(lerp, 1);
			yield return null;
		}
	}
}
