/*
 * Gently rocks an object around its starting local rotation and height using an animation curve.
 * Start records the pivots and a time offset. Each Update turns elapsed time into two ping-pong
 * phases and eases the transform toward the sampled targets.
 */
using UnityEngine;

public class Wobbler : SweetMonoBehaviour {
	
    public bool startWithRandomDelta; //wobble off async with respect to other particles	
    
    public AnimationCurve wobbleCurve;
    
	public float heightAmount = 0.01f;	
	public float lerpSpeed = 10;	
	
	public float rotAmount = 6; //amount to rotate	
	
    public float speed = 0.7f; //wobbling rate per sec

    private Vector3 pivot; //original position
    private Vector3 rotationPivot; //original rotation

    private float time;

    public void Start()
    {
	    if (startWithRandomDelta)
	    {
		    // A random start phase desynchronizes objects; otherwise every instance starts at
		    // phase 0.5.
		    time = Random.value / speed;
	    }
	    else
	    {
		    time = 0.5f / speed;
	    }
        
        pivot = transform.localPosition;
        rotationPivot = transform.localEulerAngles;
    }

    public void Update()
    {
        time += Time.deltaTime;

        var t = time * speed;
        
        // PingPong folds time into 0 to 1 and back; the second phase runs at 95% speed and is
        // offset by 0.35, so height and rotation drift out of step.
        var y = wobbleCurve.Evaluate(Mathf.PingPong(t, 1));
        var x = wobbleCurve.Evaluate(Mathf.PingPong(t * 0.95f - 0.35f, 1));
        
        Wobble(y, x);

    }

    void Wobble(float lerp1, float lerp2)
    {
        float h;

        //y rotation
        h = (rotationPivot.y - rotAmount / 2) + rotAmount * (lerp1);

        if(rotAmount != 0)
        {            
            // Eases toward the target each frame, so rotation trails the curve instead of
            // following it exactly.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(rotationPivot.x, h, rotationPivot.z), Time.deltaTime * lerpSpeed);
        }

        //height
        h = (pivot.y - heightAmount / 2) + heightAmount * (lerp2);

        transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(pivot.x, h, pivot.z), Time.deltaTime * lerpSpeed);

    }
}
