/*
 * Drives one launched ball: its reactions to pegs, walls and end zones, scoring, slow-motion
 * triggers, pausing, a sleep timer that removes a stalled ball, and a temporary enlarged state.
 * Update handles pause and resume, the stall countdown and bounds clamping each frame. FixedUpdate
 * runs the slow-motion checks and snapshots the rigidbody state that ResumeBall restores.
 * OnCollisionEnter sets lastHitPeg, hangTime and travelDistance, which the slow-motion checks
 * read. Game flow is shared through the static GameStateContainer.currentState, which this class
 * moves between running, slow-motion-check and slow-motion states.
 */
using UnityEngine;
using System.Collections;
public class Ball : SweetMonoBehaviour, ITeleportabel {
	
	/// <summary>
	/// Caps both hangTime and the accumulated slow-motion time, in seconds.
	/// </summary>
	private const float MaxSlowMotionTime = 5.0f;
	
	private GameObject floor;
	
	public PeggleCannon parentCannon;
	private LevelData hud;

	public float velocityMultiplier = 1.25f;
	public int damage = 1;
	
	/// <summary>
	/// Vines, unbreakables, blue star flowers and small candies never replace this value.
	/// </summary>
	public IPeg lastHitPeg = null;
	
	/// <summary>
	/// Seconds since the last peg contact, capped at MaxSlowMotionTime; CanRunSlowMotion needs at
	/// least 0.45.
	/// </summary>
	[System.NonSerialized]
	public float hangTime = 0f;
	
	public float BonusEffectTime = 0.4f;
	
	public LayerMask mapLayer;
	
	private Vector3 previousPosition;
	
	private Behaviour halo = null;
	
	/// <summary>
	/// Rises by one per non-peg bounce, up to maxBounceSounds; the pitch is 1 + 0.25 per step, so
	/// after 12 bounces it stays at 4.
	/// </summary>
	private float currentBounceSound = 0f;
	
	private int maxBounceSounds = 12;
	
	private bool megaSized = false;
	private Vector3 originalScale;
	
	/// <summary>
	/// Only grows once a peg has been hit; it is passed to the skillshot check.
	/// </summary>
	private float travelDistance = 0f;
	public ParticleSystem nutTrailParticle = null;
	
	private Vector3 savedVelocity = new Vector3();
	private Vector3 savedAngularVelocity = new Vector3();
	private Vector3 savedPosition = new Vector3();
	
	/// <summary>
	/// Seconds left before a slow ball dives away; it is reset to 6 whenever the ball moves fast
	/// enough.
	/// </summary>
	private float selfDestructTimer = 6f;

	private BonusBallContainer bonusBallContainer = null;
	
	
	/// <summary>
	/// Every third qualifying hit on a required peg spawns a BluePop effect and resets the count.
	/// </summary>
	private int bluePegHit = 0;
	private int timesToHitBluePegForBluePopEffect = 3;
	private bool firstLevel = false;
	
	private bool hasHitPeg;
	private float ignoreTimer;
	private float currentSlowMotionTime;
	private Quaternion lookAtRotation;
	private GameObject sleepParticle;
	private float shrinkFactor;
	
	public bool BallIsCharge {get; private set;}
	
	void Awake(){
		this.previousPosition = this.rigidbody.position;
		originalScale = transform.localScale;
		if (UserPrefs.GetInt("CurrentLevel", 0) == 0) {
			firstLevel = true;
		}
	}
	
	void Start(){
		
		lookAtRotation = Quaternion.LookRotation(Camera.main.transform.position - transform.position);
		
		if(nutTrailParticle != null) 
			nutTrailParticle.enableEmission = false;
		
		floor = GameObject.FindGameObjectWithTag("Finish");
		parentCannon = GameObject.FindGameObjectWithTag("MainCannon").GetComponent<PeggleCannon>();
		hud = LevelData.MainHUD;

		GameObject bonusBallContainerGameObject = GameObject.Find("BonusBallContainer");
		if(bonusBallContainerGameObject != null) 
		{
			bonusBallContainer = bonusBallContainerGameObject.GetComponent<BonusBallContainer>();
		}
		
		// The bonus scene counts the ball as slow at a higher speed, so the sleep countdown starts
		// sooner.
		if (Application.loadedLevelName == "bonus_scene"){
			velocityLimit = 2.75f;
		}

	}
	
	void FixedUpdate(){
		// We need this explicitly in FixedUpdate because PauseBall() and ResumeBall() require the physics system.
		if (GameStateContainer.currentState != GameState.WIN_BONUS_MODE) { // Ensure no slo-mo when running the Bonus game
			checkSlowMo();
		}
		
		if(!rigidbody.isKinematic) {
			savedVelocity = rigidbody.velocity;
			savedAngularVelocity = rigidbody.angularVelocity;
			savedPosition = transform.position;
		}
	}
	
	void Update(){
		// While paused, the ball is made kinematic once and the rest of Update is skipped; on the
		// first frame after the pause it is resumed.
		if (GameStateContainer.currentState == GameState.PAUSED){
			if(!this.rigidbody.isKinematic) {
					PauseBall();
			}
			return;
		} else if (rigidbody.isKinematic) {
			ResumeBall();
		}
		
		hangTime += Time.deltaTime;
		
		if(hangTime > MaxSlowMotionTime)
			hangTime = MaxSlowMotionTime;

		if (this.lastHitPeg != null){
			this.travelDistance += Mathf.Abs(Vector3.Distance(transform.position, previousPosition));
		}
		
		
		// Check if the ball is below the floor... fall through the floor...
		if(this.transform.position.y < (floor.transform.position.y-2))
		{
			// Falling more than two units below the Finish-tagged floor ends the ball in the
			// normal way.
			reachedEnd(false);
		}
		

		//do not move past MapLayerColliders...
		CheckOutOfBound();
		
		// Speed here is |vx| + |vy|, not the vector length: a velocity of (1, 0.4) sums to 1.4,
		// under the default 1.5, so the ball turns toward the camera and its timer runs.
		if(Mathf.Abs(this.rigidbody.velocity.x)+Mathf.Abs(this.rigidbody.velocity.y) <= velocityLimit) {
				this.transform.rotation = Quaternion.Slerp(this.transform.rotation, lookAtRotation, Time.deltaTime * 3.0f);
				selfDestructTimer -= Time.deltaTime;
				
				// Count down faster when the ball has almost stopped moving.
				if ( (this.rigidbody.velocity.magnitude <= 0.5f) && (selfDestructTimer > 1.5f) && (Mathf.Abs(this.rigidbody.velocity.x)+Mathf.Abs(this.rigidbody.velocity.y) <= 0.2f) )  {
					// When the ball has nearly stopped, the timer runs at double rate until it
					// reaches 1.5: starting from 6 it takes 2.25 s to get there, then 1.5 s more
					// at the normal rate.
					selfDestructTimer -= Time.deltaTime;
				}
				
				// At 4 s or less one SleepText object is spawned; it is destroyed again once the
				// timer is reset above 4.
				if(selfDestructTimer <= 4) {
					if(sleepParticle == null)
						sleepParticle = (GameObject)Instantiate(GameLibrary.GetObject("SleepText"), transform.localPosition, Quaternion.identity);
				}
				
				if(selfDestructTimer <= 0f) {
					StartCoroutine(SleepDive());
				}
		} else { // Set time to more generous value to ensure enough time for item to activate.
			selfDestructTimer = 6f;
		} // End velocity check
		
		if(selfDestructTimer > 4f && sleepParticle != null) { // More safety.
			Destroy(sleepParticle);
		}
		
		// Code for Fan ignoring relies on the scripts that drive the Spin and Blast spawns
		if(IsIgnoringFanLayer) {
			if(ignoreTimer <= 0) {
				gameObject.layer = LayerMask.NameToLayer("Ball");
				IsIgnoringFanLayer = false;
			}
			ignoreTimer -= Time.deltaTime;
		}
	} // End update
	
	/// <summary>
	/// Freezes x, pushes the ball up and along negative z, then after 0.1 s moves it to a layer
	/// that skips peg collisions; the sleep text is cleared after one more second.
	/// </summary>
	IEnumerator SleepDive() {
		
		rigidbody.constraints = RigidbodyConstraints.FreezePositionX;
		rigidbody.AddForce(new Vector3(0f, 5f, -10f));
		
		yield return new WaitForSeconds(0.1f);
		
		// Ignore collisions with pegs by setting layer to special layer masked away in Physics Settings
		gameObject.layer = LayerMask.NameToLayer("BallIgnore");
		
		yield return new WaitForSeconds(1.0f); // Make sure particle fades away.
		
		Destroy(sleepParticle);
		sleepParticle = null;
		
	}
	
	/// <summary>
	/// Casts a ray along the movement since the last call; if a mapLayer collider lies on that
	/// path, the ball is placed at the hit point, so a fast ball cannot cross a wall within one
	/// frame.
	/// </summary>
	void CheckOutOfBound()
	{
		RaycastHit hitInfo;
		var direction = transform.position - previousPosition;
		
		if (Physics.Raycast (previousPosition, direction, out hitInfo, Vector3.Distance(transform.position, previousPosition), mapLayer.value))
			rigidbody.position = hitInfo.point;
		
		previousPosition = rigidbody.position;
	}
	
	/// <summary>
	/// In a check state, a spherecast ahead looks for a peg worth slowing down for. In a
	/// slow-motion state, time is counted and the state drops back when no target is ahead or the
	/// time runs out. Level index 3 skips all of this.
	/// </summary>
	void checkSlowMo(){
		if (LevelData.MainHUD.currentLevelIndex == 3)
			return;
		
		if(GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO 
		   || GameStateContainer.currentState == GameState.RUNNING_SLOWMO
		   || GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL
		   || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL){
		
			if (GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL || GameStateContainer.currentState == GameState.RUNNING_SLOWMO){
				
				// A click ends slow motion by jumping to the cap; otherwise the step is counted in
				// unscaled seconds: with fixedDeltaTime 0.02 and timeScale 0.25, each step adds
				// 0.08.
				if(Input.GetMouseButtonDown(0))
					currentSlowMotionTime = MaxSlowMotionTime;
				else
					currentSlowMotionTime += Time.fixedDeltaTime / Time.timeScale;
				
				if (currentSlowMotionTime >= MaxSlowMotionTime){
					GameStateContainer.currentState = GameState.RUNNING;
					return;
				}
			}
			
			
			float sphereCastSize = 1.5f;
			
			// Special states only check when the last hit peg is one of the HUD's combo pegs, and
			// they use a narrower 0.95 radius.
			if (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL){
				if (lastHitPeg == null){
					return;
				}

				var combo = false;
				
				for (int i = 0; i < hud.comboPeg.Length; i++)
					if (lastHitPeg.GetGameObject() == hud.comboPeg[i]){
						combo = true;
						break;
				}
				
				if(!combo){
					return;
				}
				
				sphereCastSize = 0.95f;
			}
			
			GameObject peg = null;
			
			//Get direction of ball
			Vector3 movementDirection = transform.position + rigidbody.velocity - transform.position;
			movementDirection.z = 0;
			
			IPeg peggleScript = null;
			
			// Takes the first Peg-tagged hit; in special states, pegs without an IPeg, or equal to
			// the last hit peg, are passed over.
			foreach(RaycastHit hit in Physics.SphereCastAll(transform.position, sphereCastSize, movementDirection, 3f)){
				if(hit.collider.tag == "Peg"){
					if (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL){
						peggleScript = (IPeg)hit.collider.gameObject.GetComponent(typeof(IPeg));
						if (peggleScript == null || peggleScript == lastHitPeg){
							continue;
						}
					}
					peg = hit.collider.gameObject;
					break;
				}
			}
			
			if(peg != null){
				
				if (peggleScript == null){
					peggleScript = (IPeg)peg.GetComponent(typeof(IPeg));
				}
				
				PeggleCamera cam = Camera.main.GetComponent<PeggleCamera>();
				
				if (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO){
					
					if(hud.ShouldRunSlowmo(this, peggleScript) && currentSlowMotionTime <= MaxSlowMotionTime){
						GameStateContainer.currentState = GameState.RUNNING_SLOWMO;
						cam.trackObject = this.gameObject;
					}
				} else if (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL){
					if(CanRunSlowMotion(peggleScript)){
						GameStateContainer.currentState = GameState.RUNNING_SLOWMO_SPECIAL;
						cam.trackObject = this.gameObject;
					}
				}
				
			} else {
				
				// With no peg ahead, slow motion falls back to the matching check state, so it can
				// start again at the next peg.
				if (GameStateContainer.currentState == GameState.RUNNING_SLOWMO || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL){
					GameStateContainer.currentState = GameStateContainer.currentState == GameState.RUNNING_SLOWMO ? GameState.RUNNING_CHECKFORSLOWMO : GameState.RUNNING_CHECKFORSLOWMO_SPECIAL;
				}
			}
		} //end if GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO
	}
		
	
	/// <summary>
	/// Needs time left, a peg that would still score, at least 0.45 s since the last hit, a
	/// breakable ordinary peg type (a hive on level 12 does not count), and a speed sum above 35.
	/// </summary>
	private bool CanRunSlowMotion(IPeg script){
		
		if (currentSlowMotionTime >= MaxSlowMotionTime){
			return false;
		}
		
		//if the peg gives no score then return (attached pegs)
		if(script.GetScore(gameObject, this.damage) <= 0)
			return false;
		
		//if ball hits peg to fast then return
		if(hangTime < 0.45f)
			return false;
		
		if (script.GetPegType() == PegType.VINE)
			return false;
		
		if (script.GetPegType() == PegType.HIVE && hud.currentLevelIndex == 12){
			return false;
		}

		if(script.GetPegType() == PegType.UNBREAKABLE)
			return false;
		
		if(script.GetPegType() == PegType.BIGUNBREAKABLE)
			return false;
		
		if(script.GetPegType() == PegType.BLUESTARFLOWER)
			return false;
		
		if(Mathf.Abs(this.rigidbody.velocity.x)+Mathf.Abs(this.rigidbody.velocity.y) <= 35)
			return false;
		
		return true;
	}
	
	
	float velocityLimit = 1.5f;
	/// <summary>
	/// Finish ends the ball. ExtraBall refunds a ball and ends it as a bucket catch. Peg and
	/// PegEffect hits add speed and score and update the combo state. Any other surface except
	/// another ball plays a rising bounce sound, and walls and the roof also add a push.
	/// </summary>
	void OnCollisionEnter(Collision col){
		
		if(col.collider.tag == "Finish") {
				reachedEnd(false);
		} else
		
		if(col.collider.tag == "ExtraBall") {
			
			var oldPos = new Vector3(col.collider.transform.position.x, col.collider.transform.position.y, col.collider.transform.position.z - 5.0f);
			AudioManager.Instance.PlaySound("Extra Ball");
			hud.AddBallsWithoutAutomaticReload(1);
			Instantiate(GameLibrary.GetObject("Saved_Shot"), oldPos + Vector3.up * 8, Quaternion.identity);
			reachedEnd(true);
			
		} else	
		
		if(col.collider.tag == "Peg" || col.collider.tag == "PegEffect")
		{
			if(GameStateContainer.currentState != GameState.WIN_BONUS_MODE) { // Ensure that player will not affect Bonus Pegs (only use Ball as a "mouse")
				// The push along the velocity is only added while the speed sum is at most 80,
				// which bounds repeated speed-ups.
				if((Mathf.Abs(rigidbody.velocity.x)+Mathf.Abs(rigidbody.velocity.y)) <= 80f) {
					rigidbody.AddForceAtPosition(rigidbody.velocity * this.velocityMultiplier, col.collider.transform.position);
				}
			}
			// Check if the Peg is a... peg
			var hitPeg = col.collider.gameObject.GetComponent<PegBase>();
			
			if(hitPeg != null) {
				
				// Blue Peg Effect
				CheckForBluePegEffect(hitPeg, col);

				var type = hitPeg.GetPegType();

				// Only combo normal pegs are left out of the tutorial; every other peg is reported
				// to it.
				if(type != PegType.NORMAL || !((NormalPeg)hitPeg).IsCombo())
					TutorialManager.Instance.PegWasHit(hitPeg);
				
				if(type != PegType.UNBREAKABLE && type != PegType.BIGUNBREAKABLE)
				if(bonusBallContainer != null)
					bonusBallContainer.ActivateArrows();
				
				// An iron gate with zero score ends handling here, so it neither scores nor resets
				// hangTime or travelDistance.
				if(type == PegType.IRONGATE && hitPeg.score == 0) {
					return;
				}
				
				// Orange mixup. Only perform for orange that is not combo
				// while the last peg is a combo
				if(PegIsCombo(this.lastHitPeg) && !PegIsCombo(hitPeg)) {
					MixEffectHelper.CreateMixEffect(this, hitPeg, lastHitPeg, transform.position);
				}
				
				var score = hitPeg.GotHit(this.gameObject, this.damage);
				
				// Only a scoring hit shrinks a megasized ball by one step.
				if(score > 0) {
					if(megaSized) {
						shrinkBall();
					}
					hud.AddScore(score, transform.position);
					EffectHelper.CheckSkillshot(hitPeg, this.hangTime, this.travelDistance, col.collider.transform.position);
				}
				
				if(type != PegType.VINE &&
				   type != PegType.UNBREAKABLE &&
				   type != PegType.BIGUNBREAKABLE &&
				   type != PegType.BLUESTARFLOWER &&
				   type != PegType.SMALLCANDY) {

					this.lastHitPeg = hitPeg;
					
					// start slow motion particle //
					bool going = false;
					SetParticleTrail(false);
					BallIsCharge = false;
					if(PegIsCombo(hitPeg)) {
						going = true;
						SetParticleTrail(true);
						BallIsCharge = true;
					}
					if(going && (PegBase)lastHitPeg) {
						CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("Acorn_Flash"), ((PegBase)lastHitPeg).transform.position, Quaternion.identity, true);
					}
					// A combo hit during normal play arms the special slow-motion check; a
					// non-combo hit during a special state returns to RUNNING.
					if(going && GameStateContainer.currentState == GameState.RUNNING) {
						GameStateContainer.currentState = GameState.RUNNING_CHECKFORSLOWMO_SPECIAL;
					} else 	if (!going && (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL)){
						GameStateContainer.currentState = GameState.RUNNING;
					}
				}
			} else if (col.collider.tag == "PegEffect") {
				if(PegIsCombo(this.lastHitPeg)) {
				}
			}
			
			EffectHelper.CheckMilestone(col.collider.transform.position);
			
			// Resetting these here makes the skillshot and slow-motion checks measure from the
			// latest peg contact.
			this.hasHitPeg = true;
			this.hangTime = 0f;
			this.travelDistance = 0f;
		}
		else if (col.collider.tag != "Ball"){
			
			if(col.collider.tag == "Wall" || col.collider.tag == "Roof") {
				
				// Ball won't die because it's stuck bouncing in sides and roof.
				if(col.collider.tag == "Wall") {
					// A ball moving sideways at less than 10 gets a push of 300 toward x = 0, so
					// it cannot keep bouncing in place against the wall.
					if(Mathf.Abs(rigidbody.velocity.x) < 10f) {
						rigidbody.AddForceAtPosition( ((rigidbody.position.x < 0f) ? Vector3.right : Vector3.left)*300f, col.collider.transform.position);
					}
				}
				
				rigidbody.AddForceAtPosition(rigidbody.velocity * (velocityMultiplier / 2.0f), col.collider.transform.position);
			}
			
			AudioManager.Instance.PlaySoundPitched("Ball Bounce", 1f + currentBounceSound * 0.25f);
			
			if(currentBounceSound < maxBounceSounds)
				currentBounceSound++;
		}

	}
	
	/// <summary>
	/// Counts BATNUT pegs, and NORMAL or STAR pegs whose IsCombo returns true, as combo; null gives
	/// false.
	/// </summary>
	private bool PegIsCombo(IPeg p){
		var pegBase = (PegBase)p;
		return pegBase != null && (pegBase.pegType == PegType.BATNUT ||
			(pegBase.pegType == PegType.NORMAL && ((NormalPeg)pegBase).IsCombo()) ||
				pegBase.pegType == PegType.STAR && ((StarPeg)pegBase).IsCombo());
	}

	private float TravelDistance(IPeg peg, IPeg lastHitPeg){
		if (lastHitPeg == null){
			return 10000;
		}
		return (peg.GetGameObject().transform.position - lastHitPeg.GetGameObject().transform.position).magnitude;
	}
	
	private void reachedEnd(bool hitBonusBucket){
		// Try-again only appears when no peg was hit and the bucket was missed. Random.value never
		// reaches 1.75, so for levels 0 to 4 it always shows; for other levels it shows about a
		// quarter of the time.
		if(!hasHitPeg && !hitBonusBucket && UnityEngine.Random.value < (LevelData.levelIndexToLoad > 4 || LevelData.levelIndexToLoad < 0 ? 0.25 : 1.75))
			EffectHelper.SpawnTryAgain();
		
		if (GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL){
			GameStateContainer.currentState = GameState.RUNNING;
		}
		
		Destroy(gameObject);
	}

	/// <summary>
	/// Adds scaleFactor to each scale axis and sets the shrink step to scaleFactor / 60, so about
	/// 60 scoring hits restore the size: a scaleFactor of 1.2 gives steps of 0.02. Calls while
	/// already megasized are ignored.
	/// </summary>
	public void MegaSize(float scaleFactor) {
		if(!megaSized) {
			originalScale = transform.localScale;
			shrinkFactor = scaleFactor / 60;
			transform.localScale = transform.localScale + new Vector3(scaleFactor, scaleFactor, scaleFactor);
			transform.rigidbody.transform.localScale = transform.rigidbody.transform.localScale + new Vector3(scaleFactor, scaleFactor, scaleFactor);
			rigidbody.mass = 0.5f;
			rigidbody.AddForce(rigidbody.velocity.normalized * 2.0f, ForceMode.Impulse);
			megaSized = true;
		}
	}
	
	/// <summary>
	/// Each step adds 0.0125 to the mass, which starts at 0.5; once the x scale is back at or below
	/// the original, the mass is set to 1 and megaSized is cleared.
	/// </summary>
	private void shrinkBall() {
		if(!megaSized)
			return;
		
		transform.localScale = transform.localScale - new Vector3(shrinkFactor, shrinkFactor, shrinkFactor);
		transform.rigidbody.transform.localScale = transform.rigidbody.transform.localScale - new Vector3(shrinkFactor, shrinkFactor, shrinkFactor);
		rigidbody.mass += 0.0125f;

		// Let's reset the ball size if we've changed size
		if (transform.localScale.x <= originalScale.x){
			rigidbody.mass = 1;
			megaSized = false;
		}
	}
	
	public void PauseBall() {
		savedVelocity = this.rigidbody.velocity;
		savedAngularVelocity = this.rigidbody.angularVelocity;
		this.rigidbody.isKinematic = true;
	}
	
	/// <summary>
	/// The position comes from the last FixedUpdate snapshot, taken before the ball turned
	/// kinematic.
	/// </summary>
	public void ResumeBall() {
		this.rigidbody.isKinematic = false;
		this.rigidbody.velocity = savedVelocity;
		transform.position = savedPosition;
		this.rigidbody.angularVelocity = savedAngularVelocity;
	}
	
	/// <summary>
	/// Moving previousPosition as well keeps CheckOutOfBound from raycasting across the jump and
	/// stopping the ball at a wall in between.
	/// </summary>
	public void Teleport(Vector3 newPosition)
	{
		transform.position = this.previousPosition = newPosition;
	}
	
	public void LaunchAnimate(){
		originalScale = transform.localScale;
	}
	
	public void SetParticleTrail(bool on) {
		if(nutTrailParticle != null) {
			nutTrailParticle.enableEmission = on;
			foreach(ParticleSystem p in nutTrailParticle.GetComponentsInChildren<ParticleSystem>()){
				p.enableEmission = on;
			}
		}
	}
	
	/// <summary>
	/// A trail that is still alive is detached, stopped from looping and given an auto-destruct
	/// component, so its particles finish after the ball is gone.
	/// </summary>
	void OnDestroy(){
		if (nutTrailParticle == null || !nutTrailParticle.IsAlive()){
			return;
		}
		nutTrailParticle.transform.parent = null;
		nutTrailParticle.loop = false;
		nutTrailParticle.gameObject.AddComponent<CFX_AutoDestructShuriken>().withChildren = false;
	}
	
	private void CheckForBluePegEffect(IPeg peg, Collision col) {
		// Counts only required pegs not yet scheduled for removal, and only when the level goal is
		// neither score-based nor item collection.
		if(peg.IsRequired() && !peg.ScheduledForKill() && LevelData.MainHUD.mapSettings.Goal != LevelGoals.Scorebased  && LevelData.MainHUD.mapSettings.Goal != LevelGoals.CollectItems) {
			bluePegHit++;
			if (bluePegHit == timesToHitBluePegForBluePopEffect) {
				Vector3 pos = new Vector3(col.transform.position.x + 0.75f, col.transform.position.y + 0.85f, col.transform.position.z);
				GameObject blueEff = (GameObject)Instantiate(GameLibrary.GetObject("BluePop"), pos, Quaternion.identity);
				blueEff.transform.parent = col.transform;
				bluePegHit = 0;
			}
		}
	}

	/// <summary>
	/// Update counts the 0.5 s down and then puts the ball back on the Ball layer.
	/// </summary>
	public void IgnoreFanCollider() {
		gameObject.layer = LayerMask.NameToLayer("IgnoreFan");
		ignoreTimer = 0.5f;
		IsIgnoringFanLayer = true;
	}
	
	public bool IsIgnoringFanLayer {get; set;}
}
