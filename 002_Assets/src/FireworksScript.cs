/*
 * Emits bursts of particles from the attached legacy particle emitter at randomized intervals
 * around fireRate. Awake turns off continuous emission, so only these timed bursts from Update
 * appear.
 */
using UnityEngine;

public class FireworksScript : SweetMonoBehaviour
{

    private float lastTime;
    private float newRate;

    public float fireRate = 1, randomNum = 1;
    public bool randomizeFireRate = true;
    public int minParticles = 0;
    public int maxParticles = 5;


    void Awake()
    {
        if (particleEmitter.emit)
        {
            particleEmitter.emit = false;
        }
        lastTime = Time.time;
        // With the defaults, fireRate 1 and randomNum 1, the wait between bursts falls anywhere
        // from 0 to 2 seconds.
        newRate = Random.Range(fireRate - randomNum, fireRate + randomNum);
    }

    void Update()
    {
        if (Time.time > lastTime + newRate)
        {
            // The integer form of Random.Range excludes its maximum, so the defaults give 0 to 4
            // particles per burst.
            particleEmitter.Emit(Random.Range(minParticles, maxParticles));
            lastTime = Time.time;
            if (randomizeFireRate)
            {
                newRate = Random.Range(fireRate - randomNum, fireRate + randomNum);
            }
        }
    }
}
