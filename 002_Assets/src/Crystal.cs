using UnityEngine;
using System.Collections;

/**
    Crystal class handles all game logic associated with the Supernova orbit that crystal peg creates.  The Supernova is very
    similar to Dynamite; it destroys pegs and gives points to players.
*/
public class Crystal : SweetMonoBehaviour {
	public LayerMask mapLayer;
    private Vector3 previousPosition;
    
    private GameObject floor;
    private void Awake() {
		previousPosition = rigidbody.position;		
        floor = GameObject.FindGameObjectWithTag("Finish");
	}
    /// <summary>
    /// Slow movement drains this from 5.5 seconds; below a speed of 0.2 it drains twice as fast, so
    /// a nearly still crystal explodes after about 2.75 seconds.
    /// </summary>
    private float selfDestructTimer = 5.5f;
    private float velocityLimit = 1.5f;
    public bool isExploding { get; set; }
    public void Start() {
        AddRandomForce();
    }
    //When the orbit goes beneath the play area, it explodes
    private void Update(){
        // The isExploding check keeps a new Explode coroutine from starting every frame while the
        // crystal sits within 20 units above the floor.
        if(transform.position.y < floor.transform.position.y + 20 && !isExploding)
        {
           StartCoroutine(Explode());
        }

        //If the orbit isn't turning quickly, it will eventually explode on its own, destroying all the pegs it can eliminate
        if(Mathf.Abs(rigidbody.velocity.x) + Mathf.Abs(rigidbody.velocity.y) <= velocityLimit) {
            // Speed here is |vx| + |vy|, so vx = 1 and vy = 0.4 gives 1.4 and already counts as
            // slow.
            selfDestructTimer -= Time.deltaTime;
            if(Mathf.Abs(rigidbody.velocity.x) + Mathf.Abs(rigidbody.velocity.y) <= 0.2f) {
                selfDestructTimer -= Time.deltaTime;
            }
            if(selfDestructTimer <= 0 && !isExploding) {
                StartCoroutine(Explode());
            }
        }
        else {
            // Any fast frame restores the full time, so only an unbroken run of slow frames can
            // trigger the explosion.
            selfDestructTimer = 5.5f;
        }
	}
    
    /**
        When the Supernova collides with a peg, an ice block or a cage it explodes, unless the peg is an ice crystal,
        a golden nut or a ghost peg.
    */
	private void OnCollisionEnter(Collision col) {
        if(col.collider.tag == "Peg" || col.collider.tag == "PegEffect" || col.collider.tag == "Coffin") {
			PegBase pegBaseRef = col.collider.gameObject.GetComponent<PegBase>();

			if(pegBaseRef != null) {
                
				// These peg types are passed without exploding, so the crystal keeps orbiting.
				if(pegBaseRef.GetPegType() == PegType.ICECRYSTAL || pegBaseRef.GetPegType() == PegType.GOLDENNUT || pegBaseRef.GetPegType() == PegType.GHOSTPEG) 
				{
                    return;
				}
			}

            if(!isExploding) {
                StartCoroutine(Explode());
            }           
        }
    }
    /**
        Exploding with the Supernova destroys ice blocks, cages and pegs within its radius; ghost pegs only register a hit.
    */
    public IEnumerator Explode() {
        // Set before the first yield so that Update and collisions cannot start a second explosion
        // during the half-second wait.
        isExploding = true;
		
		//Generate the explosion and hide crystal before waiting
		CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("SuperNovaFX"), gameObject.transform.position, Quaternion.identity, true);
		HideCrystal();		
		// The centre is taken before the wait, so the blast lands where the crystal was hidden
		// even if the body keeps moving.
		Vector3 center = transform.position;
		yield return new WaitForSeconds(0.5f);
		AudioManager.Instance.PlaySound("Supernova");
		//Overlap sphere to encompass a large radius
		foreach(Collider col in Physics.OverlapSphere(center, 7.0f))
		{
                
			//Kill the ice block and its child
			if(col.tag == "PegEffect") {
                col.gameObject.GetComponent<PegIceBlock>().DestroyIcePegAndChild(this.gameObject);
			}
            //Kill the cage and trigger the animation
            if(col.tag == "Coffin") {
                col.GetComponent<Coffin>().KillCoffin(col.gameObject);
            }

            //Get the peg and destroy it
            PegBase p = col.GetComponent<PegBase>();
            // Ice blocks and cages without a PegBase stop here once handled above.
            if(p == null) continue;
            
            //Unbreakable pegs are set to one health so they can be destroyed
            if(p.GetPegType() ==  PegType.UNBREAKABLE || p.GetPegType() == PegType.BIGUNBREAKABLE) {
                // Health is forced to 1 before healthLeft is read, so unbreakable pegs always
                // score with a multiplier of 1.
                p.health = 1;
            }
            
            //Ghost pegs only register the hit
            if(p.GetPegType() == PegType.GHOSTPEG) {
                col.gameObject.GetComponent<GhostPeg>().GotHit(this.gameObject, 1);
                // Ghost pegs are neither scored nor killed here.
                continue;
            }
            
            //Destroy the peg, pass the health left for multiplier
			int multi = p.healthLeft();
			// The multiplier is read before GotHit lowers health: if GotHit returns 100 for a peg
			// with 3 health left, 300 is added.
			int score = p.GotHit(this.gameObject, p.healthLeft());

			//Linear multiplier system
			score *= multi;
            LevelData.MainHUD.AddScore( score, p.transform.position, true, false );
            p.KillPeg();
        }
        
        GameObject goRadius = new GameObject();
        goRadius.name = "Radius Of Supernova";
        goRadius.transform.position = center;
        goRadius.AddComponent<Assets.Cysavan.Flowerpop.Debug.RadiusVisualizer>().Radius = 7.0f;
		
		    Destroy (this.gameObject);
            Destroy(goRadius);
    }
    
    /// <summary>
    /// The object stays alive, so the Explode coroutine keeps running after the crystal is hidden.
    /// </summary>
    private void HideCrystal() {
        //Turn off renderer and collider
        collider.enabled = false;
		renderer.enabled = false;
	}

    /// <summary>
    /// The integer Random.Range excludes the maximum, so x lies in -25..24 and y in 5..19; (10, 12)
    /// becomes a force of (500, 600).
    /// </summary>
    public void AddRandomForce() {
        Vector3 force;
        force = new Vector3();
        force.x = Random.Range(-25, 25);
        force.y = Random.Range(5,20);
        rigidbody.AddForce(force * 50.0f);
    }

    /// <summary>
    /// Casts from last frame's position to the current one against mapLayer and snaps the body back
    /// to the hit point if it crossed map geometry.
    /// </summary>
    private void checkOutOfBound() {
		RaycastHit hit;
		Vector3 direction = transform.position - previousPosition;
		if (Physics.Raycast(previousPosition, direction, out hit, Vector3.Distance(transform.position, previousPosition), mapLayer.value)) {
			rigidbody.position = hit.point;
		}
		previousPosition = rigidbody.position;
	}
}
