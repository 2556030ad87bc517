/*
 * Steers balls and golden nuts towards one end of a fan's air stream and spawns trail effects
 * along it. FanPeg calls InitFan to size the trigger and end points, and sets BlowingBackwards to
 * pick the direction. A body kept in the stream for six seconds makes Update call RestartFan,
 * unless half a second passes after a trigger exit first.
 */
using System.Collections;
using UnityEngine;

public class AirStream : MonoBehaviour
{
    public Transform EndPoint;
    public Transform StartPoint;
    public float MaxAirStreamSpeed;

    public bool BlowingBackwards { get; set; }
    private float fanPower;
    
    private GameObject airStreamEffect;
    private Transform backwordsEndPoint;
    private FanPeg fan;
    /// <summary>
    /// Counts down from 6 while a body stays in the stream; 0 means idle, and dropping below 0
    /// triggers the fan restart in Update.
    /// </summary>
    private float triggerTimer;
    private Collider lastHitObject;
    private float timer = 0.8f;

    private void Start()
    {
        airStreamEffect = GameLibrary.GetObject("AirStreamTrail");
    }

    private void Update()
    {
        if (triggerTimer < 0f) {
            fan.RestartFan();
            StopCoroutine("resetTimer");
            triggerTimer = 0;
        } else if (triggerTimer > 0) {
            triggerTimer -= Time.deltaTime;
        }

        if (timer <= 0f) {
            if (BlowingBackwards) {
                InstantiateAirStreamEffectBackwards();
            } else {
                InstantiateAirStreamEffectForward();
            }
            timer = 0.8f;
        }
        timer -= Time.deltaTime;
    }

    private void InstantiateAirStreamEffectForward() {
        var inst = (GameObject) Instantiate(airStreamEffect, StartPoint.position, transform.parent.rotation);
        inst.transform.parent = gameObject.transform;
        inst.GetComponent<AirStreamTrail>().InitForwords(StartPoint, (StartPoint.position - EndPoint.position).sqrMagnitude);
    }

    private void InstantiateAirStreamEffectBackwards() {
        var inst = (GameObject) Instantiate(airStreamEffect, EndPoint.position, transform.parent.rotation);
        inst.transform.parent = gameObject.transform;
        inst.GetComponent<AirStreamTrail>().InitBackwords(EndPoint, (EndPoint.position - StartPoint.position).sqrMagnitude);
    }

	public void InitFan(float fanPower, float endPoint, FanPeg parentFan)
	{
		fan = parentFan;
		this.fanPower = fanPower;
		EndPoint.localPosition = new Vector3(endPoint, 0, 0);
        var bc = collider as BoxCollider;
        if (bc != null) {
            // The collider spans from StartPoint to the unshifted end point: with endPoint 10 and
            // StartPoint at local x 1, size x is 10 and center x is 6, covering 1 to 11, and
            // EndPoint then moves on to 10.8.
            bc.size = new Vector3(EndPoint.localPosition.x, 1, 1);
            bc.center = new Vector3(EndPoint.localPosition.x / 2 + StartPoint.localPosition.x, 0, 0);
        }
        EndPoint.localPosition += new Vector3(0.8f, 0, 0);

		// backwordsEndPoint is the same Transform as StartPoint, so the shift also moves
		// StartPoint itself 0.4 back.
		backwordsEndPoint = StartPoint;
		backwordsEndPoint.localPosition -= new Vector3(0.4f, 0, 0);
	}

	private void OnTriggerStay(Collider other)
	{
		if (other.rigidbody == null || other.rigidbody.isKinematic)
			return;

		if (other.tag != "Ball" && !other.name.Contains("GoldenNut"))
			return;

		// A repeat stay by the same collider cancels a pending reset started by OnTriggerExit.
		if (lastHitObject != other) {
			lastHitObject = other;
		}
		else {
			StopCoroutine("resetTimer");
		}

		if (triggerTimer == 0) {
			triggerTimer = 6f;
		}

		Transform endPoint;
		if (BlowingBackwards)
			endPoint = backwordsEndPoint;
		else
			endPoint = EndPoint;

		// Target speed grows by fanPower each step up to MaxAirStreamSpeed, and the change per
		// step is capped at 15: from rest with fanPower 5 and max 20, speed goes to 5, then about
		// 10, then about 15.
		Vector3 desiredVelocity = (endPoint.position - other.transform.position).normalized * Mathf.Min(other.rigidbody.velocity.magnitude + fanPower, MaxAirStreamSpeed);
		Vector3 deltaVelocity = desiredVelocity - other.rigidbody.velocity;
		deltaVelocity = Vector3.ClampMagnitude(deltaVelocity, 15);

		other.rigidbody.velocity = Vector3.ClampMagnitude(other.rigidbody.velocity + deltaVelocity, MaxAirStreamSpeed);
		if (BlowingBackwards && other != null)
		{
			if (other != null)
			{
				var ball = other.GetComponent<Ball>();
				if (ball != null)
					ball.IgnoreFanCollider();
			}
		}
	}

	private void OnTriggerExit()
	{
		StartCoroutine("resetTimer");
	}

	private IEnumerator resetTimer()
	{
		yield return new WaitForSeconds(0.5f);
		triggerTimer = 0;
	}

	public void ResetWindEffect()
	{
		AirStreamTrail[] airStreamTrailObjects = gameObject.GetComponentsInChildren<AirStreamTrail>();

		foreach(AirStreamTrail trail in airStreamTrailObjects){
			trail.KillGameObject();
		}
	}
}
