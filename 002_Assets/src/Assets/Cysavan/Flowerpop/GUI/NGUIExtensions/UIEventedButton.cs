/*
 * Raises a Click event with the button's GameObject when clicked, but only while this component is
 * enabled.
 */
using System;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI.NGUIExtensions
{
	public class UIEventedButton : UIButtonScale
	{
		public event Action<GameObject> Click;
		
		public void OnClick()
		{
			if (!enabled)
			{
				return;
			}
			
			if (Click != null)
			{
				Click(gameObject);
			}
		}
	}
}
