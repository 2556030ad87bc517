/*
 * A projectile that speeds up along its local right axis, bobbing up and down, until it has gone
 * Range units from where it started. When it touches a peg trigger, it skips several protected
 * kinds of peg. Ghost pegs take a single hit and ice blocks are broken. Other pegs take damage 5
 * and are killed, and the score grows with each peg this projectile hits.
 */
using Assets.Cysavan.Extensions;
using System;
using UnityEngine;

public class BeeProjectile : SweetMonoBehaviour {
    public float MaxSpeed;
    public float Acceleration;
    public float Range;

    private Vector3 startPosition;
    private float squaredRange;
    private float currentSpeed;
    private float elapsedTime;
    private float bobMovement;
    /// <summary>
    /// The extra multiplier starts at 2 and doubles after each scoring hit.
    /// </summary>
    private int hitModifier = 2;
    
    void Start () {
        // Comparing squared distances avoids a square root each frame.
        squaredRange = Range * Range;
        startPosition = transform.position;
    }

    void Update () {
        transform.position += transform.right * currentSpeed * Time.deltaTime;
        // The vertical bob follows sin(elapsedTime × speed), so it gets faster as the projectile
        // speeds up. currentSpeed starts at 0, so there is no movement on the first frame.
        transform.position += Vector3.up * Mathf.Sin((elapsedTime) * (currentSpeed)) * Time.deltaTime;
        currentSpeed = Mathf.Min(currentSpeed + Acceleration * Time.deltaTime, MaxSpeed);

        if((transform.position - startPosition).sqrMagnitude >= squaredRange) {
            Destroy(gameObject);
        }

        elapsedTime += Time.deltaTime;
    }

    void OnTriggerEnter(Collider other) {
        if(other.tag != "Peg" && other.tag != "PegEffect") {
            return;
        }

        if(other.gameObject.FindChildByName("ComboPeg(Clone)")) {
            return; // can't hurt combo pegs
        }

        if(other.gameObject.GetComponent<SnowCloud>()) {
            return;
        }

        if(other.gameObject.GetComponent<GoldenNutPeg>()) {
            return;
        }

        GhostPeg ghost = other.gameObject.GetComponent<GhostPeg>();

        if(ghost != null) {
            ghost.GotHit(gameObject, 1);
            return;
        }

        PegIceBlock iceBlock = other.GetComponent<PegIceBlock>();

        if(iceBlock != null) {
            // Execution continues after the ice block is broken, so the peg under it is still
            // handled below.
            iceBlock.DestroyIcePegAndChild(gameObject);
        } 

        IPeg pegScript = (IPeg)other.gameObject.GetComponent(typeof(IPeg));

        if(pegScript == null) {
            return;
        }

        PegBase peg = pegScript as PegBase;

        if(peg != null) {

            if(peg.pegType == PegType.UNBREAKABLE || peg.pegType == PegType.FANPEG || peg.pegType == PegType.BIGUNBREAKABLE) {
                return;
            }
        }

        // If the peg has no PegBase, peg is null and the small candy check is skipped.
        if(peg != null && peg.pegType == PegType.SMALLCANDY) {
            other.GetComponent<SmallCandyPeg>().Destroy();
        }

        // The peg's return value is scaled by 5 + hitModifier. If the first peg returns 10 it
        // scores 10 × 7 = 70; the next peg is scaled by 9, then 13, 21 and so on.
        int score = pegScript.GotHit(gameObject, 5) * (5 + hitModifier);
        hitModifier *= 2;
        if(score > 0) {
            LevelData.MainHUD.AddScore(score, pegScript.GetGameObject().transform.position);
        }

        // Angry bees score inside their own GotHit and are left alive here.
        if(other.GetComponent<AngryBeePeg>() == null) {
            pegScript.KillPeg();
        }
    }
}
