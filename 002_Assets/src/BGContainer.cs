/*
 * Groups the objects that make up one background theme so they can be switched on or off together.
 * Null entries in objectsToLoad are skipped by both Show and Hide.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BGContainer 
{
	public BackgroundType type;
	public List<GameObject> objectsToLoad;
	public MeshRenderer BackgroundRenderer;

    public void Show()
	{
    	foreach(var obj in objectsToLoad)
		{	
			if(obj == null) continue;
			obj.SetActive(true);
		}
    }

	public void Hide()
	{		
		foreach(var obj in objectsToLoad)
		{	
			if(obj == null) continue;
			obj.SetActive(false);
		}
   	}

	public void ActivateDawn(Material firstWinOfTheDayMaterial)
	{
	}
}
