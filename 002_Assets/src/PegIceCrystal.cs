/*
 * Ice crystal peg that reacts only to objects tagged Ball. A hit plays a sound and swaps a
 * non-charged ball for an ice ball with the same velocity. On its final hit the crystal spawns a
 * death effect and removes itself before the base hit logic runs. A combo hit instead awards a
 * flat score, shows floating text and scatters one crystal per remaining health point.
 */
using UnityEngine;

public class PegIceCrystal : PegBase
{       
    private GameObject iceBall;

    protected override void Start()
    {        
        // The ice ball prefab is looked up once here so SwapBall can instantiate it; if the lookup
        // yields null, balls are never swapped.
        iceBall = GameLibrary.GetObject("IceBall");     
        base.Start();
    }

    public override int GotHit(GameObject hitBy, int damage)
    {
        if (hitBy.tag == "Ball")
        {
            AudioManager.Instance.PlaySound("IceCrystal Hit");
            var thisBall = hitBy.GetComponent<Ball>();
            if (thisBall == null)
            {
                return 0;
            }
            if (!thisBall.BallIsCharge)
            {
                SwapBall(hitBy);                
            }

            // A health of one means this hit is the last, so the crystal plays its death effect
            // before base.GotHit handles the hit.
            if (healthLeft() == 1)
            {
                KillPegIceCrystal();
            }
            return base.GotHit(hitBy, damage);
        }
        return 0;
    }

    public void ComboHit()
    {
        var position = transform.position;
        position += Vector3.up*2f;
        var score = 500;
        LevelData.MainHUD.AddScore(score);
        var addScore = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), transform.position + Vector3.down * 2f, Quaternion.identity);
        addScore.renderer.material.color = Color.red;
        RotatingText thisText = addScore.GetComponent<RotatingText>();
        thisText.startSize = 0.5f;
        thisText.endSize = 0.8f;
        thisText.lifeTime = 2.5f;
        thisText.delta = new Vector3(0.0f, -1f, 0f);
        thisText.SetText("+" + score.ToString());
        
        var crystal = GameLibrary.GetObject("Crystal");
        // Crystal count equals the remaining health, so a crystal with 3 hits left spawns 3
        // crystals two units above it, while the score text appears two units below.
        for (int i = 0; i < healthLeft(); ++i)
        {
            Instantiate(crystal, position, MixEffectHelper.CreateRandomRotation());
        }
        KillPegIceCrystal();
    }

    public void SwapBall(GameObject ball)
    {
        if (ball.GetComponent<IceBall>())
        {
            return;
        }
        if (iceBall != null)
        {
            GameObject swappedBall = (GameObject)Instantiate(iceBall, ball.transform.position, Quaternion.identity);
            swappedBall.rigidbody.velocity = ball.rigidbody.velocity;
            // The new ball spins about z against its travel: a ball moving right (x velocity 4)
            // gets angular velocity -5, and one moving left or straight down gets +5.
            var mod = 5 * (swappedBall.rigidbody.velocity.x > 0 ? -1 : 1);
            swappedBall.rigidbody.angularVelocity = new Vector3(0, 0, mod);
            Destroy(ball); 
        }   
    }

    public void KillPegIceCrystal()
    {        
        Instantiate(GameLibrary.GetObject("CrystalDeathFX"), transform.position, Quaternion.identity);
        TweenScale.Begin(gameObject, 0.2f, new Vector3(0, 0, 0));
        Destroy(gameObject);                        
    }
}
