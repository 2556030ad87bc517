/*
 * Pulses the alpha of the flower dust bar's Glow sprite from Init until End, which stops the
 * coroutine and hides the glow.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.Extensions;

public class HighlightFlowerDustBar : VisualTutorialAid
{
	private UISprite fdAlpha;
	
	public override string Name
	{
        get
        {
            return "highlight_flowerdust";
        }
	}

	public override void Init()
	{
		StartCoroutine(Run());
	}
	
	public override void End()
	{
		StopAllCoroutines();
		if(fdAlpha != null)
		{
			fdAlpha.alpha = 0;
		}
	}
	
	private IEnumerator Run()
	{
		fdAlpha = GameObject.Find("FlowerDustBar_Tutorial_Highlight").FindChildByName("Glow").GetComponent<UISprite>();
		while(true)
		{
			// Alpha starts at 1, reaches 0 after 0.5 s and returns to 1, one cycle per second.
			fdAlpha.alpha = Mathf.PingPong(1 + Time.time * 2, 1);
			yield return null;
		}
	}
}
