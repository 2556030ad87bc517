using System.Collections.Generic;
using UnityEngine;


/**
    IceBall class handles all game logic for the Extra Ice Ball ability.  The Ice Ball passes through some pegs without
    affecting them; they include the Ice Crystal Peg, Snow Cloud Peg, Iron Gate Peg, Golden Nut Peg, and Fan Peg.
*/
public class IceBall : SweetMonoBehaviour 
{    
	private const float VelocityLimit = 1.5f;
	private const float VelocityDampen = 0.2f; //An under estimation of a limit to properly do dampening.
	
	public float VelocityMultiplier = 1.25F;
	
	/// <summary>
	/// Pegs of these types are passed without being hit, scored or killed.
	/// </summary>
	private readonly HashSet<PegType> ignoredPegs;
	private float selfDestructTimer = 5.5f;

	public IceBall()
	{
		this.ignoredPegs = new HashSet<PegType>()
		{
			PegType.ICECRYSTAL,
			PegType.SNOWCLOUD,
			PegType.IRONGATE,
			PegType.GOLDENNUT,
			PegType.FANPEG
		};
	}
	public void Start()
	{
        // IgnoreLayerCollision is a global physics setting, so it affects every object on these
        // layers, not only this ball.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("IceBall"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("CollideBallAndDynamiteOnly"), LayerMask.NameToLayer("IceBall"));
    }

    //If the Ice Ball stays idle for long enough, it ends
    public void Update(){
		// Same idle rule as the Crystal: |vx| + |vy| ≤ 1.5 drains the timer, and ≤ 0.2 drains it
		// twice as fast.
		if(Mathf.Abs(rigidbody.velocity.x) + Mathf.Abs(rigidbody.velocity.y) <= VelocityLimit) {
            selfDestructTimer -= Time.deltaTime;
            if(Mathf.Abs(rigidbody.velocity.x) + Mathf.Abs(rigidbody.velocity.y) <= VelocityDampen) {
                selfDestructTimer -= Time.deltaTime;
            }
            if(selfDestructTimer <= 0) {
                ReachedEnd();
            }
        }
        else {
            selfDestructTimer = 5.5f;
        }
    }

    //Peg events and irreversible changes to the game resources when touching
    public void OnTriggerEnter(Collider other){

		if(other.tag == "Peg")
		{

            IPeg pegType = (IPeg) other.GetComponent(typeof(IPeg));

            if(this.ignoredPegs.Contains(pegType.GetPegType()))
            {
                return;
            }
            
            PegBase pb = pegType as PegBase;
            if(pb != null)
            {
                //Unbreakable pegs are set to one health so they can be destroyed
                if(pb.GetPegType() ==  PegType.UNBREAKABLE || pb.GetPegType() == PegType.BIGUNBREAKABLE)
                {
                    pb.health = 1;
                }
                
                // Health is read before the hit so the score scales with the peg's remaining
                // health.
                int multi = pb.healthLeft();
                int score = pb.GotHit(other.gameObject, 1);
                score *= multi;

                LevelData.MainHUD.AddScore(score, this.transform.position + new Vector3(0,2,0));
                pb.KillPeg();
            }
        }
		else if(other.tag == "PegEffect")
		{
            other.gameObject.GetComponent<PegIceBlock>().DestroyIcePegAndChild(this.gameObject);
        }
        else if(other.tag == "Coffin")
        {
            other.GetComponent<Coffin>().KillCoffin(other.gameObject);
        }
		else if(other.tag == "ExtraBall")
		{
            // The shot marker is placed 5 units lower in z and 8 units above the extra ball.
            var pos = new Vector3(other.transform.position.x, other.transform.position.y, other.transform.position.z - 5);
			AudioManager.Instance.PlaySound("Extra Ball");
			LevelData.MainHUD.AddBallsWithoutAutomaticReload(1);
            Object.Instantiate(GameLibrary.GetObject("Saved_Shot"), pos + Vector3.up * 8, Quaternion.identity);
            ReachedEnd();
        }
        else if(other.tag == "Finish")
        {
            ReachedEnd();
        }
        else if(other.tag == "Wall" || other.tag == "Roof")
        {
            if(other.tag == "Wall") {
                // A slow ball hitting a wall is pushed toward x = 0 with a force of 300 so it does
                // not slide along the wall.
                if(Mathf.Abs(rigidbody.velocity.x) < 10.0f) {
                    rigidbody.AddForceAtPosition((rigidbody.position.x < 0 ? Vector3.right : Vector3.left) * 300.0f, other.transform.position);
                }
            }
            // The default multiplier of 1.25 gives a push of 0.625 × velocity at each wall or roof
            // contact.
            rigidbody.AddForceAtPosition(rigidbody.velocity * (VelocityMultiplier / 2.0f), other.transform.position);
        }
	}
    
    //Leave the special slow motion state and destroy the Ice Ball
    private void ReachedEnd()
    {
        // Only the two special slow-motion states are reset; any other state is left untouched.
        if(GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL)
        {
            GameStateContainer.currentState = GameState.RUNNING;
        }
        Destroy(this.gameObject);
    }
}
