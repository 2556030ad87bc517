/*
 * Pulses the target score glow and the objective glow together from Init until End, which stops
 * the loop and clears both alphas.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.Extensions;

public class HighlightScoreAndFlowerLabel : VisualTutorialAid
{
	private UISprite objSprite;
	private UISprite scoreSprite;
	
	public override string Name
	{
        get
        {
            return "highlight2";
        }
	}
	

	public override void Init()
	{
		StartCoroutine(Run());
	}
	
	public override void End()
	{
		StopAllCoroutines();
		if(scoreSprite != null)
		{
			scoreSprite.alpha = 0;
		}
		if(objSprite != null)
		{
			objSprite.alpha = 0;
		}
	}
	
	private IEnumerator Run()
	{
		scoreSprite = GameObject.Find("TargetScore_Glow").GetComponent<UISprite>();
		objSprite = GameObject.Find("Objective").FindChildByName("Glow").GetComponent<UISprite>();
		
		// If either sprite is missing, neither one pulses.
		if(scoreSprite == null || objSprite == null)
			yield break;
		
		while(true)
		{
			// Both glows share one value, so they stay in phase; at Time.time 0.25 both read 0.5.
			float lerp = 1 + Time.time * 2;
			scoreSprite.alpha = Mathf.PingPong(lerp, 1);
			objSprite.alpha = Mathf.PingPong(lerp, 1);
			yield return null;
		}
	}
}
