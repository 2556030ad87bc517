/*
 * Uses the same alpha pulse on the moves container's Glow sprite. Init starts the loop, and End
 * stops it and zeroes the alpha.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.Extensions;

public class HighlightMovesLabel : VisualTutorialAid
{
	private UISprite movesAlpha;
	
	public override string Name
	{
        get
        {
            return "highlight";
        }
	}
	
	public override void Init()
	{
		StartCoroutine(Run());
	}
	
	public override void End()
	{
		StopAllCoroutines();
		if(movesAlpha != null)
		{
			movesAlpha.alpha = 0;
		}
	}
	
	private IEnumerator Run()
	{
		// This lookup runs during Init, because a coroutine executes synchronously up to its first
		// yield.
		movesAlpha = GameObject.Find("MovesContainer").FindChildByName("Glow").GetComponent<UISprite>();
		while(true)
		{
			movesAlpha.alpha = Mathf.PingPong(1 + Time.time * 2, 1);
			yield return null;
		}
	}
}
