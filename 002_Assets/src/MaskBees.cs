/*
 * Masks every AngryBeePeg plus the cannon on the main camera, passing the Ball layer, and releases
 * the masks on End.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Cysavan.Extensions;

public class MaskBees : VisualTutorialAid
{
	public override string Name
	{
        get
        {
            return "mask_bees";
        }
	}
	
	public override void Init()
	{
		List<GameObject> masks = new List<GameObject>(10);
		
		foreach(AngryBeePeg fp in FindObjectsOfType(typeof(AngryBeePeg)))
		{
			masks.Add(fp.gameObject);
		}
		
		// A PeggleCannon must exist in the scene.
		masks.Add(FindObjectOfType<PeggleCannon>().gameObject);
		
		MaskingHelper.CreateMask(Camera.main, masks, "Default", new string[] { "Ball" });
	}
	
	public override void End()
	{
		MaskingHelper.ReleaseAll();
	}
}
