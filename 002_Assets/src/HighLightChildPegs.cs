/*
 * On Init, spawns a TutorialHighlight at each direct child's world position and plays its tweens
 * forward. End does nothing.
 */
using UnityEngine;

public class HighLightChildPegs : VisualTutorialAid
{
	public string name = "highlight";
	
	public override string Name
	{
        get
        {
            return name;
        }
	}
	
	public override void Init()
	{
		foreach(Transform t in transform)
		{
			GameObject go = (GameObject)Instantiate(GameLibrary.GetObject("TutorialHighlight"));
			go.transform.position = t.position;
			
			go.SetActive(true);
			foreach(UITweener ut in go.GetComponentsInChildren<UITweener>())
				ut.Play(true);
		}
	}
	
	public override void End()
	{
	}
}
