/*
 * Moves a bucket-like object upward as a bonus percentage fills, and plays a ball-landing
 * animation when it reaches the top. SetPercentage sets the target height, and Update moves the
 * object toward it every frame. Reaching endY calls reachedTop, which resets the HUD's bonus-ball
 * multiplier, drops the target back to the start height and runs BallWaitAndJumpIn.
 */
using System.Collections;
using UnityEngine;

public class BonusBallContainer : SweetMonoBehaviour {
    private float startY;
    private float targetY;
    /// <summary>
    /// Top height in world units. The object sits at its start height at 0 percent and here at 100.
    /// </summary>
    private float endY = 60f;
    private Vector3 targetPosition;

    public ParticleSystem arrow1;
    public ParticleSystem arrow2;
    public ParticleSystem arrow3;
    public ParticleSystem plusOne;
    public GameObject Ball;
    public Transform BallPositionInBucket;
    public Transform BallPositionOutsideBucket;

    private void Start() {
        startY = targetY = transform.position.y;

        targetPosition = transform.position;
    }

    private void Update() {
        if (transform.position.y > targetY) {
            // Falls at a constant 30.5 units per second, clamped so it never goes below the target
            // or above endY.
            targetPosition.y = Mathf.Clamp(targetPosition.y - (Time.deltaTime * 30.5f), targetY, endY);
        }
        else if (transform.position.y < targetY) {
            // Rising eases in with Lerp. The half-unit overshoot lets it reach and pass the target
            // instead of slowing forever just below it.
            targetPosition.y = Mathf.Lerp(targetPosition.y, targetY + 0.5f, Time.deltaTime * 2f);

            if(targetPosition.y >= endY) {
                reachedTop();
            }
        }
        transform.position = targetPosition;
    }

    public void SetPercentage(float p) {
        // Maps 0 to 100 linearly onto startY to endY: with startY 40, p 50 gives 50. At exactly
        // 100 the target becomes 63, so the eased rise crosses endY and calls reachedTop.
        targetY = startY + ((endY - startY) / 100f) * p;
        if(p == 100f) {
            targetY = endY + 3f;
        }
    }

    private void reachedTop() {
        LevelData.MainHUD.ResetBonusBallMultiplier();
        
        
        SetPercentage(0f);
        // Stops any running ball animation so that the new one starts fresh from the outside
        // anchor.
        StopAllCoroutines();
        StartCoroutine(BallWaitAndJumpIn());
    }

    private IEnumerator BallWaitAndJumpIn() {
        Ball.transform.parent = BallPositionOutsideBucket;
        Ball.transform.localPosition = Vector3.zero;
        yield return new WaitForSeconds(0.7f);

        BallPositionOutsideBucket.position = new Vector3(BallPositionOutsideBucket.position.x, BallPositionInBucket.position.y, BallPositionOutsideBucket.position.z);

        float t = 0f;
        // Apex of the jump, 10 units above the midpoint between the anchors. It is the control
        // point of the quadratic Bezier curve below, and t grows by 1.4 per second, so the arc
        // takes about 0.7 seconds.
        Vector3 peak = Vector3.Lerp(BallPositionOutsideBucket.position, BallPositionInBucket.position, 0.5f) + (Vector3.up * 10f);
        while(t < 1) {
            t += Time.deltaTime * 1.4f;

            Vector3 m = (1-t)*(1-t)*BallPositionOutsideBucket.position + 2 * t * (1-t) * peak + t * t *BallPositionInBucket.position;
            Ball.transform.position = m;

            yield return null;
        }
        Ball.transform.parent = BallPositionInBucket;
        // The ball starts one unit below the inside anchor, then after a short pause eases up to
        // it.
        Ball.transform.localPosition = Vector3.down;
        t = 0f;
        yield return new WaitForSeconds(0.2f);
        while(t < 1) {
            t += Time.deltaTime * 1.2f;
            Ball.transform.localPosition = Vector3.Lerp(Ball.transform.localPosition, Vector3.zero, t);
            yield return null;
        }
    }

    public void ActivateArrows() {
        arrow1.Play();
        arrow2.Play();
        arrow3.Play();
        if(plusOne != null) {
        plusOne.Play();
        }
    }
}
