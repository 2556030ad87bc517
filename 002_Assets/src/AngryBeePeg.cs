/*
 * A bee peg that flies around the far end of the board and then leaves past the camera. While it
 * is in play, Update steers it toward a random point at z 49 and picks a new point every second.
 * It also grows from scale 0.2 to full size. Once TimeInPlay has passed it gets a stronger
 * steering profile, heads for a spot beside the camera, and is destroyed after it flies past. A
 * hit pays out Score directly, with floating text, a bonus object and particles.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class AngryBeePeg : PegBase {
    public float maxSpeed = 25f;
    public float maxForce = 3f;
    public float mass = 5f;
    /// <summary>
    /// maxSpeed, maxForce, mass and turnSpeed are the starting values; CheckForExit makes all four
    /// more aggressive once the bee leaves.
    /// </summary>
    public float turnSpeed = 10f; //higher == sharper turns

    public int Score { get; set; }
    public float TimeInPlay { get; set; }

    private Vector3 velocity;
    public Vector3 target;
    /// <summary>
    /// Seconds between new random targets; SetRandomTarget resets accTargetTime to zero.
    /// </summary>
    float targetTime = 1f;
    Vector2 xBounds = new Vector2(-20f, 20f);
    Vector2 yBounds = new Vector2(-5f, 15f);
    float accTargetTime = 0;
    float accTimeInPlay = 0;
    bool done = false;
    GameObject angryBeeBonus;
    float lastHit;

    protected override void Start() {
        allowDisplace = false;
        target = SetRandomTarget();
        transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        angryBeeBonus = GameLibrary.GetObject("AngryBeeBonus");
    }

    protected override void Update() {
        
        if(GameStateContainer.currentState != GameState.PAUSED) {
            Steer();
            CheckForSize();
            CheckForNewTarget();
            CheckForExit();
        }
    }

    /// <summary>
    /// Seek steering: the gap between the wanted velocity and the current one is clamped to
    /// maxForce, then divided by mass. Starting at rest with the defaults, the wanted speed is 25
    /// and the steering is clamped to 3, then 3/5 = 0.6 is added to the velocity on each Update.
    /// This adds the same amount on every call, whatever the frame time. Velocity never exceeds
    /// maxSpeed.
    /// </summary>
    void Steer() {
        Vector3 desiredDirection = target - transform.position;

        Vector3 desiredVelocity = desiredDirection.normalized * maxSpeed;

        Vector3 steering = desiredVelocity - velocity;
        steering = Vector3.ClampMagnitude(steering, maxForce) / mass;

        velocity = Vector3.ClampMagnitude(velocity + steering, maxSpeed);

        transform.position += velocity * Time.deltaTime;
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(desiredDirection), Time.deltaTime * turnSpeed);
    }

    private float t = 0;
    private void CheckForSize() {

        // The exact compare works because the else branch below sets the scale to exactly 1.
        if(transform.localScale.x == 1) {
            return;
        }

        if(t < 1) {
            transform.localScale = Vector3.Lerp(new Vector3(0.2f, 0.2f, 0.2f), new Vector3(1f, 1f, 1f), t);
        } else if(t >= 1) {
            transform.localScale = new Vector3(1f, 1f, 1f);
        }
        // t rises at twice the frame time, so the growth from 0.2 to 1 takes about half a second.
        t += Time.deltaTime * 2;
    }

    void CheckForNewTarget() {
        if(Camera.main == null) {
            Destroy(gameObject);
            return;
        }

        if(!done) {
            accTargetTime += Time.deltaTime;

            if(accTargetTime >= targetTime) {
                target = SetRandomTarget();
            }
        } else {

            // While the bee is still short of z 40 on its way out, maxSpeed grows by 60 on every
            // frame.
            if(transform.position.z < 40f) {
                maxSpeed += 60f;
            }

            if(transform != null && Camera.main != null) {

                // The bee is destroyed once it is more than 2 units nearer than the camera along
                // z.
                if(transform.position.z + 2f < Camera.main.transform.position.z) {
                    Destroy(gameObject);
                }
            }
        }
    }

    void CheckForExit() {
        if(Camera.main == null) {
            Destroy(gameObject);
            return;
        }

        // The !done guard makes this switch run once. The offset moves the target 3 units toward
        // the middle of the board. For example, a bee at x -8, y 10 gets (3, -3, 0).
        if(accTimeInPlay >= TimeInPlay && !done) {
            done = !done;
            Vector3 camPos = Camera.main.transform.position;
            float extraAmount = 3f;
            Vector3 extAmount = new Vector3(transform.position.x < 0 ? extraAmount : -extraAmount, transform.position.y < 5f ? extraAmount : -extraAmount, 0);
            target = camPos + extAmount;

            maxSpeed += 10;
            turnSpeed += 10;
            maxForce += 2;
            mass -= 1;
        }

        // The clock keeps running after the switch, but only the first crossing matters.
        accTimeInPlay += Time.deltaTime;
    }

    public override int GotHit(GameObject hitBy, int damage) {

        // Hits within 0.2 seconds of the previous one are ignored and give no effects.
        if(lastHit > Time.time - 0.2f) {
            return 0;
        }

        lastHit = Time.time;

        // The score is added here, and the method returns 0. BeeProjectile multiplies that 0 and
        // so adds nothing, and it does not kill this peg.
        LevelData.MainHUD.AddScore(Score);
        GameObject rText = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), transform.position + (Vector3.down * 2f), Quaternion.identity);
        rText.renderer.material.color = Color.red;

        RotatingText rtScript = rText.GetComponent<RotatingText>();
        rtScript.startSize = 0.5f;
        rtScript.endSize = 0.8f;
        rtScript.lifeTime = 1.5f;
        rtScript.delta = new Vector3(0, 1, 0);

        rtScript.SetText("+" + Score.ToString());

        Instantiate(angryBeeBonus, transform.position + new Vector3(0, 4, 0), Quaternion.identity);

        foreach(ParticleSystem p in transform.gameObject.GetComponentsInChildren<ParticleSystem>()) {
            p.Play();
        }

        return 0;
    }

    /// <summary>
    /// x is drawn from -20 to 20 and y from -5 to 15, with z fixed at 49. Resetting accTargetTime
    /// restarts the countdown to the next target.
    /// </summary>
    private Vector3 SetRandomTarget() {
        accTargetTime = 0;
        return new Vector3(UnityEngine.Random.Range(xBounds.x, xBounds.y), UnityEngine.Random.Range(yBounds.x, yBounds.y), 49);
    }
}
