using UnityEngine;

public class HollidayGift : MonoBehaviour
{

	#region Variables
	public GameObject Popup;
	public bool Active = false;
	#endregion

	#region Unity Functions

	// Use this for initialization
	private void Start()
	{
		// Spawns one Popup copy at the origin on start, whatever the value of Active.
		Instantiate(Popup, new Vector3(0, 0, 0), Quaternion.identity);
	}

	// Update is called once per frame
	private void Update()
	{
		
	}

	#endregion
}
