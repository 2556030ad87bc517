/*
 * Masks the scene around this object's direct children, and around the cannon and trajectory if
 * MaskCannon is set, using MaskingHelper on the main camera. End calls ReleaseAll.
 */
using System.Collections.Generic;
using UnityEngine;

public class DarkenAndHighlightChildren : VisualTutorialAid
{
	public bool AddMaskedObjectComponent;
	public bool MaskGUICamera;
	public bool MaskBallLayer;
	public bool MaskCannon;
    public string maskName = "mask";

    public override string Name
    {
        get
        {
            return maskName;
        }
    }

    public override void Init()
	{
		List<GameObject> masks = new List<GameObject>();
		
		// Enumerating a Transform yields only its direct children, not deeper descendants.
		foreach(Transform t in transform)
		{
			GameObject go = t.gameObject;
			
			if(AddMaskedObjectComponent)
				go.AddComponent<MaskedObject>();
			
			masks.Add(go);
		}
		
		if(MaskCannon)
		{
			// Both lookups expect a PeggleCannon and an object named Vector Trajectory in the
			// scene.
			masks.Add(FindObjectOfType<PeggleCannon>().gameObject);
			masks.Add(GameObject.Find("Vector Trajectory"));
		}
		
		if(MaskBallLayer)
		{
			MaskingHelper.CreateMask(Camera.main, masks, "Default", new string[] { "Ball" });
		}
		else
		{
			MaskingHelper.CreateMask(Camera.main, masks, "Default", null);
		}
	}
	
	public override void End()
	{
		MaskingHelper.ReleaseAll();
	}
}
