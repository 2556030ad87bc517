using UnityEngine;

/**
    DynamiteStick class handles all logic associated with dynamite.  The dynamite explodes when it hits a peg, falls below
    the play area or stays idle, destroying pegs, ice blocks and cages in its radius and giving the player points.
*/
public class DynamiteStick : SweetMonoBehaviour {
    public float Radius = 3.0f;
    public int Strength = 5;
    private GameObject floor;
    [System.NonSerialized] public PeggleCannon parentCannon;
    /// <summary>
    /// For the first 0.5 seconds, collisions only damp the stick, so sticks spawned side by side do
    /// not set each other off.
    /// </summary>
    private float spawnDelay = 0.5f;

    //Check for out of bounds
    public LayerMask mapLayer;
    private Vector3 previousPosition;
    private float idleTime = 0f;
    private bool exploded = false;
    const string RICOCHET_AUDIO_NAME = "Dynamite Impact";
    private void Awake() {
        previousPosition = rigidbody.position;
    }

    //Add some arbitrary force on the ball and torque
    private void Start(){
        floor = GameObject.FindGameObjectWithTag("Finish");
        parentCannon = GameObject.FindGameObjectWithTag("MainCannon").GetComponent<PeggleCannon>();
        // The strong x torque makes the stick tumble mostly around one axis.
        rigidbody.AddTorque(Random.Range(-5000, 5000), Random.Range(-500, 500), Random.Range(-500, 500));
        AddRandomForce();
    }
    public void AddRandomForce() {
        Vector3 force;
        force = new Vector3();
        force.x = Random.Range(-25, 25);
        force.y = Random.Range(5, 20);
        rigidbody.AddForce(force * 75.0f);
    }
    /*
        Explode when at the bottom of the play area and if the dynamite stays idle.
    */
    private void Update(){
        // This fires 2 units below the floor, which is lower than the Crystal's threshold.
        if(transform.position.y < floor.transform.position.y - 2.0f)
        {
            explode();
        }
        if(spawnDelay > 0)
        {
            spawnDelay -= Time.deltaTime;
        }
        // A squared speed under 0.01 means a speed below 0.1; after 0.5 seconds at rest the stick
        // explodes.
        if((rigidbody.velocity.sqrMagnitude < 0.01f ))
        {
            idleTime += Time.deltaTime;
            if(idleTime >= 0.5f)
            {
                explode();
            }
        }
        else {
            idleTime = 0f;
        }
        checkOutOfBound();
    }
    //When the dynamite hits an object, explode unless if it is the same dynamite object, a ball, or spawntime is not finished
    private void OnCollisionEnter(Collision col) {
        if(col.collider.tag == "Dynamite" || col.collider.tag == "Ball" || spawnDelay > 0)
        {
            // A force of -2 × vx works against sideways drift without detonating.
            rigidbody.AddForce(rigidbody.velocity.x * -2, 0, 0);
        }
        else{
            explode();
        }
        
    }

    /// Run destruction algorithm
    private void explode()
    {
        if(exploded) {
            return;
        }
        exploded = true;
        float totalHealth = 0; float totalHit = 0;
        foreach(Collider other in Physics.OverlapSphere(transform.position, Radius))
        {
            //If its an ice block
            if(other.tag == "PegEffect") {
                other.gameObject.GetComponent<PegIceBlock>().DestroyIcePegAndChild(this.gameObject);
            }
            //Destroy cage AND TRIGGER ANIMATION
			if(other.tag == "Coffin")
			{
                // Immediately destroy the cage and play the particle and audio.
                CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("CageParticle"), other.transform.position, Quaternion.identity, true);
                totalHit += 1;
                // A cage counts as one hit worth 100 health in the score formula.
                totalHealth += 100.0f;
                Destroy(other.gameObject);
                    AudioManager.Instance.PlaySound("Cage Peg Impact");
            }

            if(other.tag == "Peg")
            {
                if(other.gameObject == this.gameObject) {
                    continue;
                }
                IPeg p = (IPeg) other.gameObject.GetComponent(typeof(IPeg));
                if(p != null) {
                    totalHit++;
                    totalHealth += p.GotHit(this.gameObject, this.Strength);
                    // Only NORMAL pegs are killed here; other types are left to whatever their own
                    // GotHit does.
                    if(p.ScheduledForKill() && p.GetPegType() == PegType.NORMAL)
                    {
                        p.KillPeg();
                    }
                }

            }
        }
        // The score is health × clamp(hits × 5, 1, 50). For 3 hits totalling 40 health, that is 40
        // × 15 = 600; at 10 or more hits the multiplier stays at 50.
        var score = Mathf.CeilToInt(totalHealth * Mathf.Clamp(totalHit * 5, 1, 50));
		if(score > 0)
		{
			// Send dynamite score to HUD
			LevelData.MainHUD.AddScore ( score );

    		GameObject hudText = (GameObject) Object.Instantiate(GameLibrary.GetObject("RotatingText"), transform.position + Vector3.up * 2, Quaternion.identity);
            hudText.renderer.material.color = Color.red;


			RotatingText myText = hudText.GetComponent<RotatingText>();
			myText.startSize = .25f;
			myText.endSize = .75f;
			myText.lifeTime = 1.5f;
			myText.delta = new Vector3(0,1,0);
			myText.SetText("+" + score.ToString());
		}
        
        // Destroy takes effect at the end of the frame, so transform.position below still holds
        // the blast position.
        Destroy(this.gameObject);
        CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BOOMExplosion"), transform.position, Quaternion.identity, true);
        AudioManager.Instance.PlaySound(RICOCHET_AUDIO_NAME);
    }

    //Logic to stay in bounds, it could get pushed outside the level sometimes
    private void checkOutOfBound() {
        
        RaycastHit hit;
        Vector3 direction = transform.position - previousPosition;
        if (Physics.Raycast(previousPosition, direction, out hit, Vector3.Distance(transform.position, previousPosition), mapLayer.value))
        {
            rigidbody.position = hit.point;
        }
        previousPosition = rigidbody.position;
    }
}
