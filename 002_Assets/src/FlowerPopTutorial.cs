/*
 * Static flower pop tutorial steps. Init finds the acorn peg, rotating text and bonus clone by
 * name, pauses the bonus particles and masks all three. CloseMasking releases the masks, shows the
 * third-time dialogue and starts any FlowerPopBonusTutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Cysavan.Extensions;

public class FlowerPopTutorial : SweetMonoBehaviour
{
	static GameObject nut;
	static GameObject rotatingText;
	static GameObject fPBonus;
	
	public static void Init()
	{
		Masking();
	}
	
	private static void Masking ()
	{
		nut = GameObject.Find("AcornPeg");
		rotatingText = GameObject.Find("RotatingText(Clone)");
		fPBonus = GameObject.Find("FlowerPopBonus(Clone)");
		// fPBonus must exist here, because its children are read without a null check.
		ParticleSystem[] particleSystems = fPBonus.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in particleSystems)
		{
			ps.Pause ();
		}
		Debug.Log("nut " + nut + " rotatingText " + rotatingText + " fPBonus " + fPBonus);
		List<GameObject> maskThese = new List<GameObject>();
		maskThese.Add(nut);
		maskThese.Add(rotatingText);
		maskThese.Add(fPBonus);
		MaskingHelper.CreateMask(Camera.main, maskThese, "Default", null);
	}
	
	public static void CloseMasking()
	{
		MaskingHelper.ReleaseAll();
		DialogueBox.ShowDialogue(TutorialInvokeTypes.Third_time_flower_pop_introduktion, 0.25f);
		
		FlowerPopBonusTutorial fpb = FindObjectOfType<FlowerPopBonusTutorial>();
		if(fpb != null)
		{
			fpb.StartTutorial();
		}
	}
}
