/*
 * One cluster of flower dust particles that sinks slowly, grows as value is added, and can absorb
 * nearby dust with a short merge animation. The manager feeds it through AddValue and Merge. It
 * clears idle when it starts flying the cluster to the bar, which ends any running merge. Particle
 * start sizes are read once in Awake so that every enable can restore them.
 */
using System.Collections;
using UnityEngine;

public class FlowerDust : SweetMonoBehaviour
{	
    [HideInInspector]
    public bool idle;    
    private static int amount;
    public ParticleSystem[] particles;
    public ParticleSystem dustTrail;
    public Vector3 startPos;
    public float flowerDustValue;
    private float emissionDist = 0.03f;
    private float downSpeed = 3f;
	
    private float[] sizes;
    private float dustSize;
	
    private Vector2 prevPos;
	
    private float lastMerge;

    private void Awake()
    {
        sizes = new float[particles.Length];
        for(int i = 0; i < particles.Length; i++)
        {
            sizes[i] = particles[i].startSize;
        }
    }
    
    private void Update()
    {
    }
    
    private void LateUpdate()
	{
        // The fall speed starts at 3 and eases toward 0.1 each frame, so the cluster slows as it
        // sinks.
        downSpeed = Mathf.Lerp(downSpeed, 0.1f, Time.deltaTime);
        transform.Translate(Vector3.down * downSpeed * Time.deltaTime);
	}
	
	private void OnEnable()
	{
        if(Camera.main == null)
            return;
        startPos = transform.position;
        prevPos = Camera.main.WorldToViewportPoint(transform.position);
        idle = true;
        flowerDustValue = 0;
        downSpeed = 3;
        for(int i = 0; i < particles.Length; i++)
        {
            particles[i].startSize = sizes[i];
        }
		amount ++;
	}
    
	private void OnDisable()
	{
        amount --;
	}
	
	//removing flowerdust from the scene when a new level is loaded
	private void OnLevelWasLoaded()
    {
        FlowerDustManager.Instance.ToggleEmission(transform, false);
    }
	

	public void Merge(Vector3 otherPos)
	{
        // A merge within 0.25 seconds of the last one is dropped, so a burst of hits starts only
        // one animation.
        if(Time.time - lastMerge < 0.25f)
            return;
		StartCoroutine(MergeIterator(otherPos));
        lastMerge = Time.time;
	}
	

    private IEnumerator MergeIterator(Vector3 otherPos)
    {
        float t = 0;
		
		Transform tr = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("Flower_Dust_Poof"), otherPos, Quaternion.identity, true).transform;
        FlowerDustManager.Instance.ToggleEmission(tr, true);
        float dist = Vector2.Distance(otherPos, transform.position); 
        while(t < 1f && idle)
        {
            t += Time.deltaTime * 2;
            yield return null;
            
            Vector3 curPos = Vector3.Lerp(otherPos, transform.position, t);
			
            tr.position = curPos;
            // Lerp clamps its factor, so t - 0.9 gives zero until t passes 0.9, and the cluster's
            // x only shifts during the last tenth of the merge.
            transform.position = new Vector3(Mathf.Lerp(transform.position.x, curPos.x, t - 0.9f), transform.position.y, transform.position.z);
        }
        FlowerDustManager.Instance.ToggleEmission(tr, false);
    }
	
	public void AddValue(float val)
	{
		flowerDustValue += val;
		float thresh = FlowerDustManager.GetDustValue(FlowerDustPeg.STANDARD);
		if(flowerDustValue < thresh)
		{
			for(int i = 0; i < particles.Length; i++)
			{
				// Below the standard peg value of 8, the size factor runs from 0.5 to 1, so a
				// value of 4 gives 0.75. From 8 upward it runs from 1 to 4 over value/64, so 16
				// gives 1.75, capping at 64.
				particles[i].startSize = sizes[i] * Mathf.Lerp(0.5f, 1f, flowerDustValue / thresh);
			}
		}
		else
		{
			for(int i = 0; i < particles.Length; i++)
			{
				particles[i].startSize = sizes[i] * Mathf.Lerp(1, 4f, flowerDustValue / (thresh * 8));
			}
		}
	}
}
