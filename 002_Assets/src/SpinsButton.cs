/*
 * Lights the lamps while SlotManager reports spins, checking every frame, and on click opens the
 * slot machine only when spins exist. It needs a TextureSwitch on the same object.
 */
using UnityEngine;

public class SpinsButton : SweetMonoBehaviour {
	private TextureSwitch lamps;
	
	public GameObject SlotMachine;

    void Start()
    {
		lamps = GetComponent<TextureSwitch>();
		CheckForSpins();
    }
    
    public void Update()
    {
        CheckForSpins();
    }
	
	void OnClick () {
        if (SlotManager.HasSpins())
        {
            NGUITools.SetActive(SlotMachine, true);
        }
	}
	
	public void CheckForSpins()
	{
	    if (SlotManager.HasSpins())
	    {
	        lamps.TurnOn();
	    }
	    else
	    {
		    lamps.TurnOff();
		}
	}
}
