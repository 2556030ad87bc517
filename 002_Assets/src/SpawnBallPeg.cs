/*
 * Cage peg that launches extra balls when hit, limited by a half-second cooldown shared with a
 * mini-ball burst, and hides its caged ball model when a hit arrives at health 1. A hit from a
 * ball whose last peg is one of the HUD's combo pegs skips spawning and goes straight to the base
 * hit logic. Its own KillPeg adds to the HUD's peg-count bonus and destroys the object at once.
 */
using UnityEngine;

public class SpawnBallPeg : NormalPeg
{

    public GameObject ball;
    public GameObject cagedBall;
    public int numBalls = 1;

    private float spawnBallCD;

    private Animation anim;

    protected override void Start()
    {
        base.Start();
        pegType = PegType.SPAWNBALL;
        anim = GetComponentInChildren<Animation>();
    }

    protected override void Update()
    {
        //fix z axis of this peg because it will freak out if not done so  
        transform.forward = new Vector3(0, 0, 1); ;
        if (spawnBallCD > 0)
        {
            spawnBallCD -= Time.deltaTime;
        }
        base.Update();
    }
    public override int GotHit(GameObject hitBy, int damage)
    {
        if (hitBy != null)
        {
            var ball = hitBy.GetComponent<Ball>();
            if (ball != null && ball.lastHitPeg != null)
            {
                // This check runs before the cooldown test, so combo-chained hits neither spawn
                // balls nor reset spawnBallCD.
                for (int i = 0; i < LevelData.MainHUD.comboPeg.Length; i++)
                {
                    if (LevelData.MainHUD.comboPeg[i] != null && ball.lastHitPeg.GetGameObject() == LevelData.MainHUD.comboPeg[i])
                    {
                        return base.GotHit(hitBy, damage);
                    }
                }
            }
        }

        if (spawnBallCD <= 0 && health > 0)
        {
            AudioManager.Instance.PlaySound("Cage Peg Impact");
            anim.Play("Take 001");
            spawnBallCD = 0.5f;
            bool flipPos = false;
            for (int i = 0; i < numBalls; i++)
            {
                GameObject ballInstance = (GameObject)Instantiate(ball);
                // Balls alternate sides: for i = 0, 1, 2, 3 they sit at x offsets 0, -1, +2 and
                // -3, all 2.5 units above the peg.
                ballInstance.transform.position = new Vector3(transform.position.x + (flipPos ? -i : i), transform.position.y + 2.5f, PeggleCamera.GameObjectZ - 0.5f);

                Vector3 vel;
                if (hitBy != null && hitBy.rigidbody != null)
                {
                    // The hitter's velocity is scaled hard and then clamped. A velocity of (4, -3)
                    // with damage 1 becomes (108, -81); the first ball flips x to -108, and
                    // clamping leaves an impulse of (-10, -10).
                    vel = hitBy.rigidbody.velocity * damage * 27;
                }
                else
                {
                    vel = Vector3.right * 6f;
                }
                // Even-indexed balls get x reversed and odd ones keep it, so consecutive balls
                // head opposite ways.
                vel.x *= (flipPos) ? 1 : -1;
                vel.x = Mathf.Clamp(vel.x, -10f, 10f);
                vel.y = Mathf.Clamp(vel.y, -10f, 10f);

                ballInstance.rigidbody.AddForce(vel, ForceMode.Impulse);

                flipPos = !flipPos;
            }
        }

        if (health == 1)
        {
            cagedBall.SetActive(false);
        }
        return base.GotHit(hitBy, damage);
    }

    public override void KillPeg()
    {
        LevelData.MainHUD.addedPegCountBonus += 1;
        isDestroyed = true;
        destructible = false;
        if (DeathEffect) Instantiate(DeathEffect, transform.position, Quaternion.identity);
        Destroy(gameObject, 0);
    }

    public void SpawnMiniBalls()
    {
        if (spawnBallCD > 0)
        {
            return;
        }
        spawnBallCD = 0.5f;
        for (int i = 0; i < 5; i++)
        {
            var miniBall = (GameObject)Instantiate(GameLibrary.GetObject("MiniBall"));
            // Five mini balls sit from x-1 to x+1 in steps of 0.5 and are tilted 45, 22.5, 0,
            // -22.5 and -45 degrees, plus up to ±5 of jitter, so they fan out along their local up
            // at 20 units per second.
            miniBall.transform.position = new Vector3(transform.position.x - 1 + 0.5f * i, transform.position.y + 2, PeggleCamera.GameObjectZ - 0.5f);
            miniBall.transform.Rotate(0, 0, 45f - 22.5f * i + UnityEngine.Random.Range(-5f, 5f));
            miniBall.rigidbody.AddForce(miniBall.transform.up * 20, ForceMode.VelocityChange);
        }

    }
}
