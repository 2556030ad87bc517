/*
 * Aims, previews and fires shots from a cannon that spins in the game plane. Update waits out a
 * short start delay after pause or tutorial. In running states it then lets Controller aim and
 * redraws a trajectory line, simulated in steps from the spawn point until something is hit. shoot
 * checks time scale, twin-ball count, game state and cooldown, then spawns a ball or calls
 * useBoost and spends one ball from the HUD. ReloadCannon starts rotateReload, whose IsReloading
 * flag stops Controller.Update and freezes lastSpawnPosition until the barrel is back on target.
 * The preview and every real launch use the same force: addVel + (spawnPosition - rotatePosition)
 * * shootVelocity.
 */
using System.Collections;
using UnityEngine;
using Vectrosity;
using Object = UnityEngine.Object;

public class PeggleCannon : SweetMonoBehaviour
{
	public CannonController Controller { get; private set; }
	public Transform rotatePosition;
	public Transform spawnPosition;
	
	public GameObject ball;
	
	/// <summary>
	/// SetCannonSkin picks index 0, 1 or 2 by CannonState, and Update sets index 1 whenever the
	/// trajectory is hidden.
	/// </summary>
	public Material[] CannonMaterials;
	
	private LevelData hud;
	/// <summary>
	/// Goes up by one on each shoot call while two balls may be alive at once and is reset by
	/// rotateReload; the preview and ShowSquirrel stop at 2.
	/// </summary>
	public int TwinBallsCount { get; set; }

	/// <summary>
	/// Set by drawTrajectory just before each CheckCollision call, which reads it as the start of
	/// the current step.
	/// </summary>
	private Vector3 batchedSphereCastPoint;
	public VectorLine line;
	public Material lineMaterial;
	public Material boosterLineMaterial;
	public GameBoost currentBoost;
	
	private float shootVelocity = 240f;
	private int numPoints = 28;
	private float ballRadius = 0.626f;
	
	/// <summary>
	/// Added to every launch force, so the shot always has an upward part on top of the barrel
	/// direction.
	/// </summary>
	private Vector3 addVel = Vector3.up * 300;
	
	private float shootCD;
	/// <summary>
	/// Set back to 0.5 on every paused or tutorial frame, so aiming resumes only half a second
	/// after play continues.
	/// </summary>
	private float startCD = 0.5f;
	public bool IsReloading;
	
	private bool hasSwiped;
	
	/// <summary>
	/// Makes shoot consume a life only once for this cannon instance.
	/// </summary>
	private bool firstShoot = true;
	
	/// <summary>
	/// Updated only while not reloading, so during the reload animation the preview keeps starting
	/// from the last aimed spawn point.
	/// </summary>
	private Vector3 lastSpawnPosition = Vector3.zero;
	
	public GameObject loadedItem;
	public GameObject loadedSquirrel;
	public GameObject loadedDynamite;
	public GameObject loadedChain;
	public GameObject loadedGiant;
	public bool lineBounce;
	
	public float timeToTutorial = 20;
	
	public bool disabled;
	public bool forceTrajectory;

	private MeshRenderer cannonMeshRenderer;
	private int drawFrames;
	public bool isShooting;

	public float lineRendererResolution = 0.3f;
	public bool lineRendererTile = true;
	public float tilingFrequency = 4f;

	/// <summary>
	/// gravityFactor and timeStep drive the preview: each step adds gravity * gravityFactor *
	/// timeStep to the force, then moves by force * timeStep. With gravity (0,-9.81,0) that adds
	/// about -12.03 to force.y per step.
	/// </summary>
	private float gravityFactor = 3067;
	private float timeStep = 0.0004f;
	
	public CannonState CannonStates { get; set; }
	
	/// <summary>
	/// Rounds odd lengths down to even (29 becomes 28), resizes the line and switches it to the
	/// booster material with a slightly wider taper.
	/// </summary>
	public void SetGuideLength(int newLength)
	{
	
		if (newLength%2 == 1)
		{
			newLength--;
		}
		
		numPoints = newLength;
		
		line.Resize(new Vector3[numPoints]);
		line.material = boosterLineMaterial;
		line.smoothWidth = true;
		
		SetGuideWidth(0.025f,numPoints);	
	}
	
	/// <summary>
	/// Width is given as a fraction of Screen.width and tapers toward a fifth of that. A line of
	/// length points has length-1 segments. Each segment gets the value computed on the previous
	/// pass, so segments 0 and 1 are full width. For 28 points and a 1080-pixel screen at 0.02,
	/// segments start at 21.6 and the last gets Lerp(21.6, 4.32, 25/27) ≈ 5.6.
	/// </summary>
	private void SetGuideWidth(float width, int length)
	{
		width *= Screen.width;
		
		var startWidth = width;
		var endWidth = width/5f;
		
		length--;
		for (var i = 0; i < length; i++)
		{
			line.SetWidth(startWidth, i);
			startWidth = Mathf.Lerp(width, endWidth,i/(float)length);
		}
	}
	
	/// <summary>
	/// Hides all four loaded models, then shows the one for currentBoost. The squirrel covers NONE
	/// and any other boost.
	/// </summary>
	public void SetupLoadedItem()
	{
		loadedSquirrel.SetActive(false);
		loadedDynamite.SetActive(false);
		loadedChain.SetActive(false);
		loadedGiant.SetActive(false);
		
		switch (currentBoost)
		{
			case GameBoost.INGAME_CHAIN:
				loadedItem = loadedChain;
				break;
			case GameBoost.INGAME_DYNAMITE:
				loadedItem = loadedDynamite;
				break;
			case GameBoost.INGAME_GIANT:
				loadedItem = loadedGiant;
				break;
			default:
				loadedItem = loadedSquirrel;
				break;
		}
		
		loadedItem.SetActive(true);
		
	}
	
	void Start ()
	{
		hud = LevelData.MainHUD;
		
		// Controller is created here; Update, FreezeCannonAtPosition, shoot and rotateReload all
		// call it.
		Controller = new IphoneController(this);
		
		var lineWidth = 0.02f;
		line = new VectorLine("Trajectory", new Vector3[numPoints], lineMaterial, lineWidth * Screen.width, LineType.Continuous);
		VectorLine.SetCamera3D();
		SetGuideWidth(lineWidth,numPoints);
		line.smoothWidth = true;
		
		line.capLength = 0;
		
		line.textureScale = 1;
		
		cannonMeshRenderer = GetComponent<MeshRenderer>();
		
		CannonStates = CannonState.Normal;
	}
	
	void Update () {
		
		if (forceTrajectory)
		{
			lastSpawnPosition = spawnPosition.position;
			line.vectorObject.SetActive(true);
			// Drawn ahead of every state check, so a forced trajectory also shows while paused or
			// in a tutorial.
			drawTrajectory(lastSpawnPosition, addVel+(lastSpawnPosition-rotatePosition.position) * shootVelocity);
		}
		
		if (LevelData.MainHUD.NumBallsAliveAtOnce > 1 && allowTwoBalls)
		{
			ShowSquirrel();
		}
			
		
		// Returning here skips the cooldown countdown as well, so shootCD does not run down while
		// paused.
		if (GameStateContainer.currentState == GameState.PAUSED || GameStateContainer.currentState == GameState.TUTORIAL_RUNNING)
		{
			startCD = 0.5f;
			return;
		}
		
		if (startCD > 0)
		{
			startCD -= Time.deltaTime;
			return;
		}
		
		if (shootCD > 0)
		{
			shootCD -= Time.deltaTime;
		}
		
		if (GameStateContainer.currentState == GameState.RUNNING 
			|| GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO 
			|| GameStateContainer.currentState == GameState.RUNNING_CHECKFORSLOWMO_SPECIAL
			|| GameStateContainer.currentState == GameState.TUTORIAL_RUNNING_SWIPE)
		{

			if (!IsReloading)
			{
				lastSpawnPosition = spawnPosition.position;
				Controller.Update();
			}
			
			// Hidden once two twin shots have been counted or the HUD forbids shooting.
			if (LevelData.MainHUD != null && LevelData.MainHUD.CanShoot && TwinBallsCount < 2)
			{
				line.vectorObject.SetActive(true);
				drawTrajectory(lastSpawnPosition,addVel+(lastSpawnPosition-rotatePosition.position) * shootVelocity);
			}
			else
			{
				line.vectorObject.SetActive(false);
				
				if (CannonMaterials != null && CannonMaterials.Length > 0)
				{
					cannonMeshRenderer.material = CannonMaterials[1];
				}
			}
		}	
		else
		{
			line.vectorObject.SetActive(false);
				
			if (CannonMaterials != null && CannonMaterials.Length > 0)
			{
				cannonMeshRenderer.material = CannonMaterials[1];
			}
		}
		
	}
	
	/// <summary>
	/// Aims, freezes the barrel and draws the preview at once, without waiting for Update; shoot
	/// unfreezes it.
	/// </summary>
	public void FreezeCannonAtPosition(Vector3 position)
	{
		Controller.AimCannonAt(position);
		Controller.FreezeCannon(true);
		
		lastSpawnPosition = spawnPosition.position;
		line.vectorObject.SetActive(true);
		drawTrajectory(lastSpawnPosition,addVel+(lastSpawnPosition-rotatePosition.position) * shootVelocity);
	}

	/// <summary>
	/// Does nothing if a reload is already running or the level is won. First turns toward a fixed
	/// rotation for about 0.8 seconds (t gains deltaTime/0.8 per frame), then turns back to
	/// Controller.lastPosition until IsAtTarget reports true.
	/// </summary>
	IEnumerator rotateReload()
	{
		
		if (IsReloading ||GameStateContainer.currentState == GameState.WIN || GameStateContainer.currentState == GameState.WIN_BONUS_MODE)
		{
			yield break;
		}
		
		IsReloading = true;

		TwinBallsCount = 0;

		// animate
		float t = 0f;
		LevelData.MainHUD.movesContainer.Reload();
		while(t < 1f)
		{
			Controller.RotateCannon(new Vector3(5.585187f,23.19687f,49f));
			t += Time.deltaTime / 0.8f;
			yield return null;
		}
		
		while (!Controller.IsAtTarget())
		{
			yield return null;
			Controller.RotateCannon(Controller.lastPosition);
		}
		
		IsReloading = false;
	}
	
	/// <summary>
	/// Fills line.points3 from index onward with a stepped ballistic path, 0.5 above start and
	/// pinned to the game plane. It stops at the first step CheckCollision reports as blocked, and
	/// draws only the points before it.
	/// </summary>
	void drawTrajectory(Vector3 start, Vector3 force, int index = 0)
	{
		if (TwinBallsCount > 2)
		{
			return;
		}

		var lineOffset = new Vector3(0, 0.5f, 0);
		var linePoint = start + lineOffset;
		
		// Zeroing z keeps the simulated path in the 2D play plane.
		force.z = 0;
		linePoint.z = PeggleCamera.GameObjectZ;

		var physicsForce = Physics.gravity * gravityFactor;
		physicsForce.z = 0;
		for (int i = index; i < line.points3.Length; ++i)
		{
			linePoint.z = PeggleCamera.GameObjectZ;
			line.points3[i] = linePoint;
		
			force += physicsForce * timeStep;				
			var movementVector = force * timeStep;
			movementVector.z = 0;
			
			batchedSphereCastPoint = linePoint;
			if (CheckCollision(movementVector))
			{
				FinalizeLine(i);
				return;
			}
			linePoint += movementVector;
		}
		
		FinalizeLine(line.points3.Length);
	}
	
	private RaycastHit batchedHitInfo = new RaycastHit();
	/// <summary>
	/// Returns whether moving by movement from batchedSphereCastPoint would hit a collider not
	/// tagged NoHit or Ball. Below y = -13 nothing counts as a hit, so the line runs on to its last
	/// point.
	/// </summary>
	private bool CheckCollision(Vector3 movement)
	{

		if (batchedSphereCastPoint.y < -13)
		{
			return false;
		}

		if (movement == Vector3.zero)
		{
			foreach (var col in Physics.OverlapSphere(batchedSphereCastPoint, ballRadius))
			{
				if ((col.tag == "NoHit") || (col.tag == "Ball"))
				{
					continue;
				}
				return true;
			}
			return false;
		}			
		
		// A perpendicular to the step. The loop runs x = -1, 0, 1, casting three parallel lines
		// about 0.695 apart (ballRadius * 1.11) to sweep the width of a ball. Only the first hit
		// on each line is checked, so one that is ignored counts that line as clear.
		var direction = new Vector3(-movement.y, movement.x, 0);
		for (float x = -1; x < 1.5; x++)
		{
			Vector3 castStart = batchedSphereCastPoint + (direction.normalized*x)*ballRadius*1.11f;
			if (Physics.Linecast(castStart, castStart + movement, out batchedHitInfo))
			{
				if ((batchedHitInfo.collider.tag == "NoHit") || (batchedHitInfo.collider.tag == "Ball"))
				{
					continue;
				}
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Below two points nothing is drawn, and the line drawn before stays as it was.
	/// </summary>
	void FinalizeLine(int cap)
	{
		if (cap < 2)
		{
			return;
		}
		
		line.drawEnd = cap;
		line.Draw3D();
	}

	public bool allowTwoBalls { get; set; }
	
	/// <summary>
	/// TwinBallsCount goes up before the disabled, state and cooldown checks, so it counts calls
	/// that reach it, not only launches.
	/// </summary>
	public void shoot()
	{

		if (Time.timeScale == 0)
		{
			return;
		}

		if (LevelData.MainHUD.NumBallsAliveAtOnce == 2)
		{
			allowTwoBalls = true;
			TwinBallsCount++;

			if (TwinBallsCount > 2)
			{
				return;
			}
		}
		
		if (disabled || LevelHelpPopup.IsActive) return;
		
		if (GameStateContainer.currentState != GameState.RUNNING && GameStateContainer.currentState != GameState.RUNNING_CHECKFORSLOWMO)
		{
			return;
		}
		
		if (shootCD > 0)
		{
			return;
		}
		
		Controller.FreezeCannon(false);
		
		if (LevelData.NumBallsAlive() < hud.NumBallsAliveAtOnce && hud.NumBalls > 0)
		{
			StartCoroutine(shootAnimation());
			
			if (currentBoost == GameBoost.NONE)
			{
				var spawnBall = (GameObject)Instantiate(ball);
				// z places the ball half its scale in front of the game plane.
				spawnBall.transform.position = new Vector3(spawnPosition.position.x, spawnPosition.position.y, PeggleCamera.GameObjectZ - spawnBall.transform.localScale.x/2f);
				spawnBall.transform.parent = LevelData.MainHUD.transform.parent;
				spawnBall.rigidbody.AddForce(addVel + (spawnPosition.position - rotatePosition.position) * shootVelocity);
				var ballScript = spawnBall.GetComponent<Ball>();
				ballScript.parentCannon = this;
				ballScript.LaunchAnimate();
				
				hud.CheckSlowmoConditions();
			}
			
			// With a boost active, useBoost fires it. If it returns false, as on a missed POKE, no
			// ball is spent and no cooldown is set.
			if (currentBoost == GameBoost.NONE || useBoost())
			{
				shootCD = 0.15f;
				
				hud.NumBalls--;
				hud.UpdateMovesCounter();
				
				HideSquirrel();
				
				if (currentBoost == GameBoost.NONE)
				{
					AudioManager.Instance.PlaySound("Squirrly Shoot");
				}
				CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BOOMExplosion"), new Vector3(spawnPosition.position.x, spawnPosition.position.y, PeggleCamera.GameObjectZ - 1f), Quaternion.identity, true);
			}
			
			// Inside the ball-count check, so the life is taken on the first call that gets this
			// far.
			if (firstShoot)
			{
				firstShoot = false;
				LifeManager.ConsumeLife(1, false);
				LifeManager.Instance.LifeWasConsumed = true;
			}
			
			IngameTutorialHelper.interruptTutorial = true;
			LevelData.timer = LevelData.MainHUD.timeToIdle;
		}
	}
	
	/// <summary>
	/// Squashes to (1.1,0.8,1) times the base y scale, eases toward a stretched (0.75,1.25,1) over
	/// about 1/6 s, then back to baseScale over about 1/4 s. isShooting drops overlapping calls.
	/// </summary>
	IEnumerator shootAnimation()
	{
		if (isShooting) {yield break;}
		isShooting = true;
	
		var baseScale = transform.localScale;
	
		transform.localScale = new Vector3(1.1f,0.8f,1f) * baseScale.y;
		
		float t = 0;
		while(t < 1f)
		{
			t += Time.deltaTime * 6f;
			transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(0.75f,1.25f,1f) * baseScale.y, t);
			yield return null;
		}
		
		t = 0;
		while(t < 1f)
		{
			t += Time.deltaTime * 4f;
			transform.localScale = Vector3.Lerp(transform.localScale, baseScale, t);
			yield return null;
		}
		
		transform.localScale = baseScale;
		isShooting = false;
	}
	
	public void HideSquirrel()
	{
		if (disabled)
		{
			return;
		}
		
		loadedItem.SetActive(false);
	}
	
	public void ShowSquirrel()
	{
		if (LevelData.MainHUD.CanShoot && hud.NumBalls > 0 && TwinBallsCount < 2 && allowTwoBalls )
		{
			loadedItem.SetActive(true);
		}
	}
	
	/// <summary>
	/// If twin mode is on and the loaded item still shows, twin mode is dropped and the item
	/// hidden. That makes the next check pass, so the reload rotation starts whenever balls remain.
	/// </summary>
	public void ReloadCannon()
	{
		if (disabled)
		{
			return;
		}
	
		SetCannonSkin();
		
		if (allowTwoBalls && loadedItem.activeSelf)
		{
			allowTwoBalls = false;
			HideSquirrel();
			line.vectorObject.SetActive(false);
		}
		
		if (LevelData.MainHUD.NumBalls > 0 && !loadedItem.activeSelf)
		{
			StartCoroutine(rotateReload());
		}
	}
	
	/// <summary>
	/// Values other than the three cases leave the state and skin unchanged.
	/// </summary>
	public void SetCannonState(CannonState state)
	{
		
		 switch (state) {
		 
		 case CannonState.Normal:
			CannonStates = CannonState.Normal;
		 	SetCannonSkin();
		 	break;
		 case CannonState.BonusLevel:
			CannonStates = CannonState.BonusLevel;
		 	SetCannonSkin();
		 	break;
		 case CannonState.TwinBall:
		 	CannonStates = CannonState.TwinBall;
			SetCannonSkin();
		 	break;
		 }
	}
	
	private void SetCannonSkin()
	{
		if (CannonMaterials != null && CannonMaterials.Length > 0)
		{
			switch (CannonStates)
			{
				case CannonState.Normal:
                   	cannonMeshRenderer.material = CannonMaterials[0];
					break;
				case CannonState.BonusLevel:
					cannonMeshRenderer.material = CannonMaterials[1];
					break;
				case CannonState.TwinBall:
					cannonMeshRenderer.material = CannonMaterials[2];
					break;
			}
		}
	}
	
	public void reloadSquirrel()
	{
		if (disabled)
		{
			return;
		}
		
		if (LevelData.MainHUD.NumBalls > 0)
		{
			SetupLoadedItem();
		}
	}
	
	/// <summary>
	/// The aim point comes from a raycast under the mouse, flattened onto the game plane; with no
	/// hit it stays at the origin. Each successful branch clears currentBoost. An unknown boost is
	/// also cleared but returns false.
	/// </summary>
	public bool useBoost()
	{
		RaycastHit hit;
		Vector3 mousePos = Vector3.zero;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
		{
			mousePos = new Vector3(hit.point.x, hit.point.y, PeggleCamera.GameObjectZ);
		}

		switch (currentBoost)
		{
		case GameBoost.POKE:
			{
				// POKE is kept armed if UsePoke fails, so a later tap can try again.
				if (MixEffectHelper.UsePoke(mousePos))
				{
					currentBoost = GameBoost.NONE;
	
					return true;
				}
				break;
			}
		case GameBoost.INGAME_DYNAMITE:
			{
				var spawnDynamite = (GameObject)Instantiate(GameLibrary.GetObject("DynamiteStick"));
				var dynamiteScript = spawnDynamite.GetComponent<DynamiteStick>();
				dynamiteScript.Strength = 10;
				dynamiteScript.Radius = 5f;
				spawnDynamite.transform.position = new Vector3(spawnPosition.position.x, spawnPosition.position.y, PeggleCamera.GameObjectZ - spawnDynamite.transform.localScale.x/2f);
				spawnDynamite.transform.parent = LevelData.MainHUD.transform.parent;
				spawnDynamite.rigidbody.AddForce(addVel + (spawnPosition.position - rotatePosition.position) * shootVelocity);

				currentBoost = GameBoost.NONE;
				return true;
			}
		
		case GameBoost.INGAME_GIANT:
			{
				var spawnBall = (GameObject)Instantiate(ball);
				spawnBall.transform.position = new Vector3(spawnPosition.position.x, spawnPosition.position.y, PeggleCamera.GameObjectZ - spawnBall.transform.localScale.x/2f);
				spawnBall.transform.parent = LevelData.MainHUD.transform.parent;
				spawnBall.rigidbody.AddForce(addVel + (spawnPosition.position - rotatePosition.position) * shootVelocity);
				var ballScript = spawnBall.GetComponent<Ball>();
				ballScript.parentCannon = this;
				ballScript.LaunchAnimate();
				ballScript.MegaSize(0.8f);

				currentBoost = GameBoost.NONE;
				return true;
			}
		
		case GameBoost.INGAME_CHAIN:
			{
				var spawnBall = (GameObject)Instantiate(GameLibrary.GetObject("ChainBall"));
				spawnBall.transform.position = new Vector3(spawnPosition.position.x, spawnPosition.position.y, PeggleCamera.GameObjectZ - spawnBall.transform.localScale.x/2f);
				
				var ballScript = spawnBall.GetComponent<ChainBall>();
				
				ballScript.Spin(Vector3.right, 25);
				
				// Both chain balls get twice the normal launch force.
				ballScript.Balls[0].rigidbody.AddForce(addVel + (spawnPosition.position - rotatePosition.position) * (shootVelocity * 2f));
				ballScript.Balls[1].rigidbody.AddForce(addVel + (spawnPosition.position - rotatePosition.position) * (shootVelocity * 2f));
				
				currentBoost = GameBoost.NONE;
				return true;
			}
		default:
			currentBoost = GameBoost.NONE;
			break;
		}
		
		return false;
	}
	
	/// <summary>
	/// Queues three giant balls at x offsets -3, -1 and +1 from the cannon, each 1 to 7 units lower
	/// (integer Random.Range). They come at startDelay, +0.535 s and +1.07 s, and the loaded item
	/// hides at once.
	/// </summary>
	public void ReleaseAllBalls(float startDelay)
	{
		var number = 3;
		var distance = number * 1f;
		for (int i = 0; i < number; i++)
		{
			var spawnPos = new Vector3(this.transform.position.x - distance + i * 2, this.transform.position.y - UnityEngine.Random.Range(1,8), PeggleCamera.GameObjectZ);
			StartCoroutine(releaseBall(startDelay + 0.535f * i, spawnPos));
			
		}
		
		loadedItem.SetActive(false);
	}
	
	/// <summary>
	/// WaitForSeconds counts scaled time. The force is random: -1000 to 2499 along the cannon's up
	/// and -4000 to 3999 sideways. At a time scale of 1 or more it is cut to a tenth.
	/// </summary>
	IEnumerator releaseBall(float delay, Vector3 pos)
	{
		yield return new WaitForSeconds(delay);
	
		CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("SquirlyFrenzy"), new Vector3(pos.x, pos.y, 45f), Quaternion.identity, true);
		
		var spawnBall = (GameObject)Instantiate(ball);
	
		spawnBall.transform.position = new Vector3(pos.x, pos.y, pos.z - spawnBall.transform.localScale.x/2f);
		spawnBall.transform.parent = LevelData.MainHUD.transform.parent;
		
		Vector3 vel = transform.up * UnityEngine.Random.Range(-1000,2500);
		vel += Vector3.right * UnityEngine.Random.Range(-4000,4000);
		
		if (Time.timeScale >= 1f)
		{
			vel *= 0.1f;
		}
		
		spawnBall.rigidbody.AddForce(vel);
		
		var ballScript = spawnBall.GetComponent<Ball>();
		ballScript.parentCannon = this;
		ballScript.MegaSize(1.25f);
	}
	
}
