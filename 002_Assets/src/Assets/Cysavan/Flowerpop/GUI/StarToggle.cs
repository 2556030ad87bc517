/*
 * Shows one of two objects, On or Off, as a star's state; Awake starts it off, and IsOn and IsOff
 * each read their own object's active flag.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI
{
	public class StarToggle : SweetMonoBehaviour, ITogglable
	{
		public GameObject On;
		public GameObject Off;
		
		public void Awake()
		{
			ToggleOff();
		}
		
		public void ToggleOn()
		{
			On.SetActive(true);
			Off.SetActive(false);
		}
		
		public void ToggleOff()
		{
			On.SetActive(false);
			Off.SetActive(true);
		}
		
		public bool IsOn
		{
			get
			{
				return On.activeSelf;
			}
		}
		
		public bool IsOff
		{
			get
			{
				return Off.activeSelf;
			}
		}
	}
}
