/*
 * Picks the container whose type matches the requested background, hides the others, shows the
 * match, and applies the dawn material when FlowerDustManager reports the first dawn of the day.
 * Setting ignore turns both Init and SetDawn into no-ops.
 */
using System.Collections.Generic;
using UnityEngine;

public class BGLoader : SweetMonoBehaviour 
{
	public bool ignore;
	public Material FirstWinOfTheDayMaterial;
	public List<BGContainer> mapContainers;
	
	private BGContainer currentTheme;
	
	public void Init(BackgroundType bgType) 
	{
		if(ignore) return;
		foreach(var t in mapContainers)
		{
			// If several containers share the type, the last one becomes currentTheme. Matching
			// containers are never hidden here.
			if(t.type == bgType) 
				currentTheme = t;
			else t.Hide(); 
		}
		
		if(currentTheme != null) 
		{
			currentTheme.Show();
			
			if(FlowerDustManager.Instance.FirstDawnOfTheDay)
			{
				currentTheme.ActivateDawn(FirstWinOfTheDayMaterial);
			}
		}
	}
	
	public void SetDawn()
	{
		if(ignore) return;
		// currentTheme stays null until Init finds a match, so SetDawn does nothing before that.
		if(currentTheme != null)
		{
			currentTheme.ActivateDawn(FirstWinOfTheDayMaterial);
		}
	}
}
