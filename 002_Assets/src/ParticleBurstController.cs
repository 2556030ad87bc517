/*
 * Emits a burst of random size from the legacy particle emitter at random intervals, with
 * continuous emission turned off.
 */
using UnityEngine;

public class ParticleBurstController : SweetMonoBehaviour {	
	private float lastTime;
	private float newRate;
	public float fireRate =1.0f;
	public bool randomizeFireRate = true;
	public float randomNum = 1.0f;
	
	public int minParticles;
	public int maxParticles = 5;
	
	void Awake () {
		if ( particleEmitter.emit )
		{
			particleEmitter.emit = false;
		}
		lastTime = Time.time;
		newRate = Random.Range(fireRate - randomNum, fireRate + randomNum);
	}
	
	
	void Update () {
		if ( Time.time > lastTime + newRate)
		{
			// Integer Random.Range excludes the upper bound, so with 0 and 5 each burst has 0 to 4
			// particles.
			particleEmitter.Emit(Random.Range (minParticles, maxParticles));
			lastTime = Time.time;
			if (randomizeFireRate) {
				newRate = Random.Range(fireRate - randomNum, fireRate + randomNum);
			}
		}
		
		
	}
}
