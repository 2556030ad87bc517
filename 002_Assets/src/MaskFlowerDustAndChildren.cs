/*
 * Masks all FlowerDust objects and this aid's direct children, passing the Ball layer, and
 * releases them through MaskingHelper.ReleaseAll on End.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Cysavan.Extensions;

public class MaskFlowerDustAndChildren : VisualTutorialAid
{
	public override string Name
	{
        get
        {
		    return "mask";
        }
	}
	
	public override void Init()
	{
		// The capacity of 10 only presizes the list; more objects still fit.
		List<GameObject> masks = new List<GameObject>(10);
		
		foreach(FlowerDust fp in FindObjectsOfType(typeof(FlowerDust)))
		{
			masks.Add(fp.gameObject);
		}
		
		foreach(Transform t in transform)
		{
			masks.Add(t.gameObject);
		}
		
		MaskingHelper.CreateMask(Camera.main, masks, "Default", new string[] { "Ball" });
	}
	
	public override void End()
	{
		MaskingHelper.ReleaseAll();
	}
}
