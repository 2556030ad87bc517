/*
 * Peg that whips its neighbours. Each hit waits half a second, then sphere-casts along its local
 * right axis across WhipRange on both sides and deals WhipDamage to every other peg found. The
 * score is multiplied by the number of hits. StartBonusRotate spins the peg. When the spin
 * settles, the peg hits itself, which fires a whip. Rotation is held while a whip is pending.
 */
using UnityEngine;
using System.Collections;

public class WhipPeg : NormalPeg
{
    bool rotating = false;
    Quaternion finalRotation;
    /// <summary>
    /// Set by GotHit and cleared at the end of SingleWhip; it stops the bonus spin while a whip is
    /// pending.
    /// </summary>
    bool waitingForWhip = false;

    public float WhipRange = 10;
    public int WhipDamage = 2;

    /// <summary>
    /// Degrees of spin about Z. Quaternion.Lerp takes the shortest path, so 450 ends where a
    /// 90-degree turn would.
    /// </summary>
    public float BonusRotationAmount = 450;

    void Start()
    {
        base.Start();

        pegType = PegType.WHIP;
    }

    void Update()
    {
        if(rotating && !waitingForWhip)
        {
            // Eases toward the target by Time.deltaTime*10 each frame. Once Unity's quaternion
            // equality says the target is reached, the spin stops and a zero-damage self-hit
            // starts a whip.
            transform.rotation = Quaternion.Lerp(transform.rotation, finalRotation, Time.deltaTime * 10);
            if(transform.rotation == finalRotation)
            {
                rotating = false;
                GotHit(gameObject, 0);
            }
        }
        base.Update();
    }


    /// <summary>
    /// Every hit, including from another whip, starts its own whip, so whip pegs caught in a whip
    /// set off further whips.
    /// </summary>
    public override int GotHit(GameObject hitBy, int damage)
    {
        waitingForWhip = true;
        StartCoroutine(SingleWhip());  
        return base.GotHit(hitBy, damage);
    }

    IEnumerator SingleWhip()
    {
        yield return new WaitForSeconds(0.5f);
        int scoreSum = 0;
        float numHits = 0;
        // The cast starts WhipRange plus half the collider width behind the peg and runs twice
        // WhipRange plus the full width, so it covers both sides equally.
        Vector3 whipOrigin = transform.position - transform.right * WhipRange - transform.right * collider.bounds.size.x / 2;
        foreach (RaycastHit hit in Physics.SphereCastAll(whipOrigin, 0.5f, transform.right, WhipRange * 2 + collider.bounds.size.x))
        {
            if (hit.collider.tag != "Peg")
                continue;

            if (hit.collider.gameObject == gameObject)
                continue;

            IPeg p = (IPeg)hit.collider.gameObject.GetComponent(typeof(IPeg));

            if (p != null)
            {
                numHits++;
                scoreSum += p.GotHit(gameObject, WhipDamage);
                // Only normal pegs are killed here once scheduled; other types are left to their
                // own handling.
                if (p.ScheduledForKill() && p.GetPegType() == PegType.NORMAL)
                {
                    p.KillPeg();
                }
            }
        }
        // The multiplier is ceil(hits*0.05). From 1 to 20 hits it is 1, and 21 hits give 2. With
        // no hits it is 0, so nothing is shown.
        var totalScore = (scoreSum * Mathf.CeilToInt(numHits * 0.05f));
        if(totalScore > 0)
        {
            LevelData.MainHUD.AddScore(totalScore);
            var rotatingText = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), transform.position, Quaternion.identity);
            rotatingText.renderer.material.color = Color.red;
            RotatingText txt = rotatingText.GetComponent<RotatingText>();
            txt.startSize = 0.5f;
            txt.endSize = 0.8f;
            txt.lifeTime = 1.5f;
            txt.delta = new Vector3(0, 1, 0);
            txt.SetText("+" + totalScore);
        }
        AudioManager.Instance.PlaySound("Flower Disappear");
        waitingForWhip = false;
    }

    public void StartBonusRotate()
    {
        // The spin is added to the current rotation. Update carries it out.
        finalRotation = transform.rotation * Quaternion.Euler(0, 0, BonusRotationAmount);
        rotating = true;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Vector3 whipOrigin = transform.position - transform.right * WhipRange - transform.right * collider.bounds.size.x / 2;
        Gizmos.DrawRay(whipOrigin, transform.right * WhipRange * 2 + transform.right * collider.bounds.size.x);
    }
}
