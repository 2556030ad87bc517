/*
 * Fakes squash and stretch by parenting meshParent under one of two helper children made in Start.
 * stretchTransform points along the velocity and grows along its up axis while the body moves
 * faster than minStretchSpeed. bounceTransform is turned to the contact normal and briefly
 * flattened after a hard enough hit. isStretching and isBouncing keep the modes apart: a bounce
 * ends any stretch, and a stretch cannot start mid-bounce. Scaling a rotated parent, not
 * meshParent itself, lets the deformation axis follow velocity or normal.
 */
using System.Collections;
using UnityEngine;

public class SquashAndStretch : SweetMonoBehaviour
{
	public GameObject meshParent;
	
	//Transforms
	private GameObject bounceTransform;
	/// <summary>
	/// The helpers' starting local scales, used as their rest scales; stretchBase below matches
	/// this.
	/// </summary>
	private Vector3 squashBase;
	private GameObject stretchTransform;
	private Vector3 stretchBase;

	//States	
	private bool isBouncing = false;
	private bool isStretching = false;

	//Base sizing (From meshParent)
	private Vector3 baseSize;
	
	//Variables for visuals/physics	
	public float stretchIntensity = 1.8f;
	/// <summary>
	/// At 1.25 the fullest squash is (1.25, 0.8, 1.25) times squashBase.
	/// </summary>
	public float bounceIntensity = 1.25f;
	public float minStretchSpeed = 0.2f;
	public float maxStretchSpeed = 20f;
	/// <summary>
	/// Also sets squash depth: the squash fraction is relative speed / (3 * threshold), so full
	/// squash comes at 0.6 or more, since Vector3.Lerp clamps.
	/// </summary>
	public float bounceThreshold = 0.20f;
	public float bounceTime = 0.04f;
	
	void Start ()
	{
		//Creating both transforms for manipulation
		
		bounceTransform = new GameObject("bounceTransform");
		bounceTransform.transform.parent = transform;
		bounceTransform.transform.localPosition = new Vector3(0,0,0);
		squashBase = bounceTransform.transform.localScale;
		
		stretchTransform = new GameObject("stretchTransform");
		stretchTransform.transform.parent = transform;
		stretchTransform.transform.localPosition = new Vector3(0,0,0);
		stretchBase = stretchTransform.transform.localScale;
		
		//Get meshParent Scale
		baseSize = meshParent.transform.localScale;
		
	}
	
	void Update()
	{
		//START STRETCHING!
		if (!isBouncing && !isStretching && rigidbody.velocity.sqrMagnitude > minStretchSpeed*minStretchSpeed)
		{
			InitiateStretch();
		}
		if (isStretching && rigidbody.velocity.sqrMagnitude < minStretchSpeed*minStretchSpeed)
		{
			StopStretch();
		}
	
		//Update our stretching
		if (isStretching)
		{
			var maxStretch = new Vector3(stretchBase.x/stretchIntensity, stretchBase.y*stretchIntensity, stretchBase.z/stretchIntensity);
		
			stretchTransform.transform.up = rigidbody.velocity.normalized;
		
			// meshParent goes back under the root for a moment so its rotation and scale are reset
			// outside the helper, then returns under it below.
			meshParent.transform.parent = transform;
		
			meshParent.transform.rotation = transform.rotation;
			meshParent.transform.localScale = baseSize;
		
			// The target fraction is squared speed over squared maxStretchSpeed, times time scale
			// clamped to 0.1–1. At speed 10 and scale 1 that is 0.25, at scale 0.5 it is 0.125.
			// The current scale eases toward it at deltaTime*5.
			stretchTransform.transform.localScale = Vector3.Lerp(stretchTransform.transform.localScale, Vector3.Lerp(stretchBase,maxStretch,(rigidbody.velocity.sqrMagnitude/(maxStretchSpeed*maxStretchSpeed))*Mathf.Clamp(Time.timeScale, 0.1f, 1f)), Time.deltaTime*5);
		
			meshParent.transform.parent = stretchTransform.transform;
		}
		
	}
	
	void OnCollisionEnter(Collision col)
	{
		// Every contact starts a coroutine; those arriving mid-bounce or below the threshold end
		// without changing anything.
		StartCoroutine(Bounce(col));
	}
	
	private void InitiateStretch()
	{

		meshParent.transform.localScale = baseSize;
		stretchTransform.transform.up = rigidbody.velocity.normalized;
		meshParent.transform.parent = stretchTransform.transform;
		
		isStretching = true;
	}
	
	private IEnumerator Bounce(Collision col)
	{
		var collisionVelocity = col.relativeVelocity.magnitude;
		if (collisionVelocity > bounceThreshold && !isBouncing)
		{
	
			var maxSquash = new Vector3(squashBase.x*bounceIntensity, squashBase.y/bounceIntensity, squashBase.z*bounceIntensity);

			if (isStretching)
			{
				StopStretch();
			}
		
			isBouncing = true;
		
			// Atan2(-nx, ny) turns the helper's up onto the contact normal: normal (0,1) gives 0°,
			// normal (1,0) gives -90°.
			bounceTransform.transform.eulerAngles = new Vector3(bounceTransform.transform.eulerAngles.x, bounceTransform.transform.eulerAngles.y, Mathf.Atan2(-col.contacts[0].normal.x, col.contacts[0].normal.y)*Mathf.Rad2Deg);
			
			meshParent.transform.parent = bounceTransform.transform;
			
			float t = 0;
			var targetScale = Vector3.Lerp(squashBase,maxSquash,collisionVelocity/(bounceThreshold*3));
			// Begins at the squashed scale and eases back to rest over bounceTime seconds.
			while (t < 1)
			{
				bounceTransform.transform.localScale = Vector3.Lerp(targetScale, squashBase, t);
				t += Time.deltaTime/bounceTime;
				yield return null;
			}
			bounceTransform.transform.localScale = squashBase;
			
			meshParent.transform.parent = transform;
			meshParent.transform.localScale = baseSize;
		
			isBouncing = false;
		}
			yield return null;
	}
	
	private void StopStretch()
	{
		meshParent.transform.parent = transform;
		stretchTransform.transform.localScale = stretchBase;
		meshParent.transform.localScale = baseSize;
		
		isStretching = false;
	}
}
