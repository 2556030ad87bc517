/*
 * Ice shell around a peg that follows the wrapped peg's position and breaks on its first ball
 * collision, scoring and killing the wrapped peg with it. AttachChildPeg must be called first.
 * Once the wrapped peg reference is null, the block destroys itself.
 */
using UnityEngine;
using System.Collections;

public class PegIceBlock : SweetMonoBehaviour
{
    public ParticleSystem DeathFX;
    public float DeathScaleTime = 1f;

    IPeg childPeg;
    PegType childPegType;
    NormalPeg normalPeg;
    GameObject childPegGO;
    Vector3 childPegPosition;

    int hits = 0;

    public void Update()
    {
        // Follows the wrapped peg whenever it has moved from where it was at attach time.
        if (childPegGO != null && childPegPosition != childPegGO.transform.position)
            gameObject.transform.position = childPegGO.transform.position;

        if (childPeg == null)
            Destroy(gameObject);
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.tag == "Ball")
            DestroyIcePegAndChild(col.gameObject);
    }

    public void AttachChildPeg(IPeg child, GameObject go, PegType childPegType)
    {
        childPeg = child;
        this.childPegType = childPegType;
        childPegPosition = go.transform.position;
        childPegGO = go;
        normalPeg = child as NormalPeg;
    }

    public void DestroyIcePegAndChild(GameObject hitBy)
    {
        // Only the first break counts; collisions while the shrink effect runs do nothing.
        hits++;
        if (hits > 1)
            return;

        // Example: base score 50 with 2 health left awards 100, on top of whatever the hit itself
        // returns.
        int points = childPeg.GetBaseScore() * Mathf.Abs(childPeg.healthLeft());
        childPeg.GotHit(hitBy, childPeg.GetBaseScore());
        LevelData.MainHUD.AddScore(points, transform.position + new Vector3(0, 2, 0));
        DestroyIcePeg();
        // Clears the death effect on a normal peg, so only the ice effect shows when it is killed.
        if (normalPeg)
            normalPeg.DeathEffect = null;
        childPeg.KillPeg();
    }

    public void DestroyIcePeg()
    {
        StartCoroutine(DestroyEffect());
    }

    IEnumerator DestroyEffect()
    {
        DeathFX.Play();
        AudioManager.Instance.PlaySound("Crush Star");
        TweenScale.Begin(gameObject, DeathScaleTime, new Vector3(0, 0, 0));
        collider.enabled = false;
        PegBase pb = childPeg as PegBase;
        // Restores the peg type that was passed to AttachChildPeg.
        pb.pegType = childPegType;
        yield return new WaitForSeconds(DeathFX.duration);
        Destroy(gameObject);

    }
}
