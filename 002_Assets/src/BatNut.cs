/*
 * Keeps a flapping nut bouncing between the level walls. Update flips horizontal velocity near
 * either wall and starts a flap when the nut is low on screen or falling fast below a chosen
 * height. Flap blends the velocity towards an upward, partly random direction, then picks a new
 * flap height.
 */
using UnityEngine;
using System.Collections;

public class BatNut : SweetMonoBehaviour {
	private Animation[] wings;
	private GameObject nutCollider;
	
	/// <summary>
	/// X positions of the walls tagged Wall, where left is any wall with negative x; with several
	/// walls, the last one seen on each side is kept.
	/// </summary>
	private float leftWall, rightWall;
	private bool isFlapping;
	
	// Variables Affecting Flap
	public float flapForce = 100;
	public float downVelocityThresh = 3;
	public float rightThresh = 0.8f;
	public float leftThresh = 0.2f;
	public float topThresh = 0.7f;
	public float bottomThresh = 0.3f;
	private float nextFlapHeight = 0.5f;
	
	public float randomHorizontalSpeed = 0.35f;
	public float horizontalSpeedModifier = 0.2f;
	/// <summary>
	/// Horizontal drift added to every flap; it keeps its sign between flaps until the nut nears
	/// the other side.
	/// </summary>
	private float xModifier = 0.2f;
	
	void Start() {
		wings = GetComponentsInChildren<Animation>();
		xModifier = horizontalSpeedModifier;
		
		nutCollider = GetComponentInChildren<BatNutCollider>().gameObject;
		GameObject[] walls = GameObject.FindGameObjectsWithTag("Wall");
		
		foreach (GameObject wall in walls) {
			if (wall.transform.position.x < 0)
				leftWall = wall.transform.position.x;
			else 
				rightWall = wall.transform.position.x;
		}
	}
	
	IEnumerator Flap(Vector3 viewPortPos) {
		if (isFlapping)
			yield break;
		isFlapping = true;
		foreach (Animation anim in wings) {
			anim.Play();
			anim.wrapMode = WrapMode.Loop;
			foreach (AnimationState state in anim) {
				state.normalizedSpeed = 7.0f;
				state.weight = 1.0f;
			}
		}
		
		yield return new WaitForSeconds(0.05f);
		Vector2 dir = new Vector2(Random.Range(-randomHorizontalSpeed, randomHorizontalSpeed), Random.Range(0.5f, 1f));
		
		if (viewPortPos.x > rightThresh) {
			xModifier = -Mathf.Abs(horizontalSpeedModifier);
			dir.x = -Mathf.Abs(dir.x);
		} else if (viewPortPos.x < leftThresh) {
			xModifier = Mathf.Abs(horizontalSpeedModifier);
			dir.x = Mathf.Abs(dir.x);
		} 
		// Example: near the right side with a random x of 0.1 and a modifier of 0.2, dir.x becomes
		// -0.1 - 0.2 = -0.3.
		dir.x += xModifier;
		float i = 0.0f;
		while (i < 1.0) {
			// i grows by 13 times the frame time, so the blend completes in about a thirteenth of
			// a second, around five frames at 60 fps.
			i += Time.deltaTime * 13;
			rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, dir * flapForce, i);
			yield return null;
		}
		if (viewPortPos.y > nextFlapHeight * 0.8)
			nextFlapHeight = Random.Range(bottomThresh, topThresh);
		isFlapping = false;
		
		foreach (Animation anim in wings) {
			foreach (AnimationState state in anim) {
				state.speed = 0.8f;
				state.weight = 1.0f;
			}
		}
		
	}
	
	void Update () {
		if (GameStateContainer.currentState == GameState.RUNNING_SLOWMO || 
			GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL ||
			Camera.main == null)
			return;
		
		nutCollider.transform.localPosition = Vector3.zero;
		
		Vector3 viewPortPos = Camera.main.WorldToViewportPoint(transform.position);
		// Horizontal position is measured between the walls, 0 at the left and 1 at the right, and
		// replaces the camera's viewport x.
		viewPortPos.x = Mathf.InverseLerp(leftWall, rightWall, transform.position.x);
		
		Vector3 velocity = rigidbody.velocity;
		
		if (viewPortPos.x > 0.95) {
			velocity.x = -Mathf.Abs(velocity.x);
		}
		else if (viewPortPos.x < 0.05) {
			velocity.x = Mathf.Abs(velocity.x);
		}
		rigidbody.velocity = velocity;
		
		if (viewPortPos.y < 0.1) {
			StartCoroutine(Flap(viewPortPos));
		} else if (rigidbody.velocity.y < -downVelocityThresh && viewPortPos.y < nextFlapHeight) {
			StartCoroutine(Flap(viewPortPos));
		}
	}
}
