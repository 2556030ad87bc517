/*
 * Floating lantern that drifts upward at a smoothed speed and flips between a lit, moving state
 * and an unlit, stopped state when a ball hits it. FixedUpdate moves the rigidbody. The
 * CheckBounds coroutine wraps lanterns that rise too high and relights stopped ones that leave
 * view on the location map. GotHit drives ToggleStop and a squash-and-spin wobble.
 */
using UnityEngine;
using System.Collections;

public class LanternPeg : PegBase {
    public bool stopped;
    float curSpeed;
    public float speed = 10f;
    public CFX2_AutoRotate rotator;
    public Wobbler wobbler;
    Renderer childRenderer;

    public GameObject halo;
    public Renderer meshRenderer;
    public Material litMaterial;
    public Material unlitMaterial;
    public ParticleSystem trail;

    float lastHit;
    bool isHitWobbling;

    RaycastHit hit = new RaycastHit();

    // Use this for initialization
    protected override void Start() {
        // Position is driven by MovePosition every physics step, so the base-class hit
        // displacement is switched off.
        allowDisplace = false;
        // Spin is randomised to 80–120% of the inspector value, so 50 becomes something in 40–60,
        // and the direction is reversed half the time.
        rotator.speed.y = Random.Range(rotator.speed.y * 0.8f, rotator.speed.y * 1.2f);
        if (Random.value > 0.5) {
            rotator.speed = -rotator.speed;
        }
        StartCoroutine(CheckBounds());
        childRenderer = GetComponentInChildren<Renderer>();
    }

    /// <summary>
    /// Polled every 0.1s rather than each frame. A lantern that rises above y 27 wraps 45 units
    /// down, then steps down by twice its height until its sphere overlaps nothing but itself.
    /// </summary>
    IEnumerator CheckBounds() {
        while (true) {
            yield return new WaitForSeconds(0.1f);
            if (transform.position.y > 27) {
                transform.position -= Vector3.up * 45;
                while (Physics.OverlapSphere(transform.position, collider.bounds.extents.y).Length > 1) {
                    transform.position -= Vector3.up * collider.bounds.size.y * 2;
                }
            }
            // On the location map, a stopped lantern that is no longer visible to any camera is
            // switched back on.
            if (!childRenderer.isVisible && stopped && GameStateContainer.currentState == GameState.LOCATIONMAP) {
                ToggleStop(!stopped);
            }
        }
    }

    void FixedUpdate() {
        if (Camera.main == null || GameStateContainer.currentState == GameState.PAUSED) { return; }
        if (stopped) {
            // With a factor of fixedDeltaTime*2 and 0.02 s steps, curSpeed loses 4% of its
            // remaining value each step.
            curSpeed = Mathf.Lerp(curSpeed, 0, Time.fixedDeltaTime * 2);
        } else {
            // Another lantern within 4 units directly above, matched by its object name, makes
            // this one brake as if stopped, so it stays below it instead of catching up.
            if (Physics.Raycast(transform.position, Vector3.up, out hit, 4) && hit.collider.name.Contains("LanternPeg")) {
                curSpeed = Mathf.Lerp(curSpeed, 0, Time.fixedDeltaTime * 2);
            } else {
                // Acceleration is gentler than braking: a factor of 0.8 against 2.
                curSpeed = Mathf.Lerp(curSpeed, speed, Time.fixedDeltaTime * 0.8f);
            }
        }

        rigidbody.MovePosition(transform.position + Vector3.up * curSpeed * Time.fixedDeltaTime);
    }

    public override int GotHit(GameObject hitBy, int damage) {
        // Hits within 0.7 s of the last accepted hit are ignored entirely, including base scoring.
        if (lastHit + 0.7f > Time.time) { return 0; }
        lastHit = Time.time;
        // Only ball hits toggle the lantern. The sound names the new state, so a stopped lantern
        // plays "Lamp On" as it restarts.
        if (hitBy.tag == "Ball") {
            if (stopped) {
                AudioManager.Instance.PlaySound("Lamp On");
            } else {
                AudioManager.Instance.PlaySound("Lamp Off");
            }
            ToggleStop(!stopped);
            StartCoroutine(HitWobble());
        }
        return base.GotHit(hitBy, damage);
    }

    /// <summary>
    /// A stopped lantern has no trail emission, no halo and the unlit material; a running one has
    /// the reverse. Callers pass !stopped to flip it.
    /// </summary>
    public void ToggleStop(bool stop) {
        stopped = stop;
        trail.enableEmission = !stopped;
        halo.SetActive(!stopped);
        if (stopped) {
            meshRenderer.material = unlitMaterial;
        } else {
            meshRenderer.material = litMaterial;
        }
    }

    IEnumerator HitWobble() {
        rotator.enabled = true;
        // A second hit during a wobble only re-enables the rotator; the coroutine already running
        // finishes the animation.
        if (isHitWobbling) { yield break; }
        isHitWobbling = true;
        float t = 0;
        float savedSpeed = rotator.speed.y;
        // Spin is boosted 25x here and eased back to the saved speed in the second phase.
        rotator.speed.y = savedSpeed * 25;
        while (t < 1) {
            // Each frame lerps from the current scale with a rising t, so the lantern reaches the
            // squashed shape in about a quarter second (t grows by 4 per second).
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1.2f, 0.85f, 1.1f), t);
            t += Time.deltaTime * 4;
            yield return null;
        }
        t = 0;

        while (t < 1) {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, t);
            t += Time.deltaTime * 3;
            rotator.speed.y = Mathf.Lerp(rotator.speed.y, savedSpeed, t);
            yield return null;
        }
        transform.localScale = Vector3.one;

        isHitWobbling = false;
        // A stopped lantern ends with its rotator disabled, so it spins only during the wobble.
        if (stopped) { rotator.enabled = false; }
    }
}
