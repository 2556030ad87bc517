/*
 * Sets the game state to RUNNING, fires the cannon once on Init and destroys itself; End only
 * destroys it.
 */
using UnityEngine;

public class TutorialAutoShoot : VisualTutorialAid
{
	public string name;
	
	public override string Name
	{
        get
        {
            return name;
        }
	}

	public override void Init()
	{
		PeggleCannon cannon = FindObjectOfType<PeggleCannon>();
		
		GameStateContainer.currentState = GameState.RUNNING;
		cannon.shoot();
		
		Destroy(gameObject);
	}
	
	public override void End()
	{
		Destroy(gameObject);
	}
	
}
