/*
 * Tap-to-dismiss text box placed under the GUI panel. While enabled it sets the game state to
 * State every frame. Once Fire1 has been pressed Taps times and MinimumShowTime has passed, it
 * sets EndState and destroys itself.
 */
using UnityEngine;
using Assets.Cysavan.AdventureFramework.i18n;

public class TextBoxTurorial : VisualTutorialAid
{
	public string name = "textbox";
	public GameState State = GameState.TUTORIAL_RUNNING;
	public GameState EndState;
	public int Taps = 2;
	public float MinimumShowTime = 1.5f;
	public bool AutoLoad;
	public TextMesh textMesh;
	public string textToLoad;
	public float PositionX;
	public float PositionY;
	
	private int tapCount;
	private bool enabled;
	
	private float showTimeStart;
	
	public override string Name
	{
        get
        {
		    return name;
        }
	}

	void Start()
	{
		if(AutoLoad)
		{
			Init();
		}
	}
	
	public override void Init()
	{	
		enabled = true;
		
		var parent = FindObjectOfType<GUIController>().GetComponentInChildren<Camera>().GetComponentInChildren<UIPanel>().transform;
		
		transform.parent = parent;
		transform.localPosition = new Vector3(PositionX, PositionY, 0);
		transform.localScale = Vector3.one;
		
		textMesh.text = TextResource.GetString(textToLoad);

		showTimeStart  = Time.time;
	}
	
	void Update()
	{
		if(!enabled)
			return;
			
		GameStateContainer.currentState = State;
		
		if(Input.GetButtonDown("Fire1"))
		{
			tapCount++;
		}
		
		// Taps made during the minimum time still count; with the defaults, two taps at 0.5 s
		// close the box just after 1.5 s.
		if(tapCount >= Taps && Time.time > showTimeStart + MinimumShowTime)
		{
			End();
		}
	}
	
	public override void End()
	{
		GameStateContainer.currentState = EndState;
		Destroy(gameObject);
	}
}
