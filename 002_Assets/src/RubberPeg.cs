/*
 * Rubber peg that plays two randomly pitched sounds on any hit, boosts slower balls in a jittered
 * version of their own direction, and triggers a glow animation when health is one.
 */
using UnityEngine;

public class RubberPeg : NormalPeg
{
    public Animator animator;

    public float Power = 10f;
    public float scaleFactor = .5f;

    private void Start()
    {
        base.Start();
        pegType = PegType.RUBBER;
    }

    private void Update()
    {
        base.Update();
    }

    public override int GotHit(GameObject hitBy, int damage)
    {
        AudioManager.Instance.PlaySoundPitched("WhitePeg", Random.Range(1f, 2f));
        AudioManager.Instance.PlaySoundPitched("Flower Impact", Random.Range(0.85f, 1.15f));
        if (hitBy && hitBy.tag == "Ball")
        {
                            
            // The boost applies only when |vx|+|vy| is at most 90. The direction gets up to ±2
            // random units per axis and is normalised, so a velocity of (3,-4) gains Power (10 by
            // default) in roughly that direction.
            if (Mathf.Abs(hitBy.rigidbody.velocity.x) + Mathf.Abs(hitBy.rigidbody.velocity.y) <= 90f )
            hitBy.rigidbody.AddForce(AwesomerizeVector(hitBy.rigidbody.velocity).normalized * Power, ForceMode.VelocityChange);
        }
        if (health == 1)
        {
            animator.enabled = true;
            animator.SetTrigger("Glow");
        }
        return base.GotHit(hitBy, damage);
    }

    private Vector3 AwesomerizeVector(Vector3 vector)
    {
        var randomFactor = 2.0f;
        return vector + new Vector3(Random.Range(-randomFactor, randomFactor), Random.Range(-randomFactor, randomFactor), 0);
    }
}
