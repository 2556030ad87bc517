/*
 * Free-floating star that drifts under its own steering force, capped at maxSpeed, and counts live
 * instances in a static field. Update saves velocity and position so a ball collision can restore
 * them, which keeps the star from being knocked about. Non-combo collisions also resume and slow
 * the ball and disable the star's collider. Explode grows a sphere that hits nearby non-combo
 * stars, while isExploding stops GotHit from destroying the exploding star early.
 */
using UnityEngine;
using System.Collections;

public class StarPeg : NormalPeg
{
    public static int liveStars = 0;

    public GameObject mesh;

    public float maxSpeed = 5f;

    private Vector3 savedVelocity = Vector3.zero;
    private Vector3 savedPosition = Vector3.zero;

    private Vector3 centerOfGravity;

    public float forceMultiplier = 3f;
    public GameObject StarHitEffect;

    private int comboHitCounter;
    private bool isExploding;

    private Vector2 forceDir = Vector3.up;

    protected override void Start()
    {
        liveStars++;
        // Each star steers around its own random point within 5 units of the world origin.
        centerOfGravity = Vector3.zero + (Vector3)(UnityEngine.Random.insideUnitCircle * 5f);
        allowDisplace = false;
        StartCoroutine(SpawnAnimation());
        base.Start();
    }

    private IEnumerator SpawnAnimation()
    {
        Vector3 baseSize = transform.localScale;
        transform.localScale = Vector3.zero;

        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime * 7;
            transform.localScale = Vector3.Lerp(transform.localScale, baseSize, t);
            yield return null;
        }
    }

    private void OnDisable()
    {
        liveStars--;
    }

    protected override void Update()
    {
        savedVelocity = rigidbody.velocity;
        savedPosition = transform.position;
        base.Update();

        if (Camera.main == null) return;
        
        // The limit is tested on the x-y speed only but rescales the whole velocity.
        if (((Vector2)rigidbody.velocity).sqrMagnitude > maxSpeed * maxSpeed)
        {
            rigidbody.velocity = rigidbody.velocity.normalized * maxSpeed;
        }

        Vector2 camPos = Camera.main.WorldToViewportPoint(transform.position);
        // Outside the central viewport box (x 0.3 to 0.7, y 0.4 to 0.6) the force turns back
        // toward the star's centre point; inside the box it turns to follow its motion.
        if (camPos.x > 0.7 || camPos.x < 0.3 || camPos.y > 0.6 || camPos.y < 0.4)
        {
            // RotateTowards also moves the force's length toward the target's by at most a fifth
            // of maxSpeed per call.
            forceDir = Vector3.RotateTowards(forceDir, centerOfGravity - transform.position, Time.deltaTime * 10, maxSpeed * 0.2f);
        }
        else
        {
            forceDir = Vector3.RotateTowards(forceDir, rigidbody.velocity, Time.deltaTime * 15, maxSpeed * 0.2f);
        }
    }

    private void FixedUpdate()
    {
        rigidbody.AddForce(forceDir * forceMultiplier, ForceMode.Acceleration);
    }

    public override int GotHit(GameObject hitBy, int damage)
    {
        // Combo stars absorb hits while comboHitCounter counts them; once it has reached 10, the
        // next hit destroys the star like a normal one.
        if (!IsCombo() || comboHitCounter >= 10)
        {
            mesh.SetActive(false);
            isDestroyed = true;
            LevelData.MainHUD.AddCustomScore(1);
            if (!isExploding)
            {
                AudioManager.Instance.PlaySound("Crush Star");
                Destroy(gameObject);
            }

            return base.GotHit(hitBy, damage);
        }
        ++comboHitCounter;
        return 0;
    }

    private void OnCollisionEnter(Collision col)
    {
        if (col.collider.tag == "Ball")
        {
            if (IsCombo())
            {
                // In combo mode the ball is sent back along the contact normal with its x-y speed
                // kept.
                col.collider.rigidbody.velocity = -col.contacts[0].normal*((Vector2)col.collider.rigidbody.velocity).magnitude;
            }
            else
            {
                col.gameObject.GetComponent<Ball>().ResumeBall();

                col.rigidbody.velocity *= 0.9f;
                collider.enabled = false;

                if (StarHitEffect)
                {
                    GameObject hitEffect = (GameObject)Instantiate(StarHitEffect, transform.position, Quaternion.identity);
                    hitEffect.transform.up = col.collider.rigidbody.velocity.normalized;
                }
            }
            rigidbody.velocity = savedVelocity;
            rigidbody.position = savedPosition;
        }
        else
        {
            // Touching anything other than a ball points the steering force along the contact
            // normal at the full maxSpeed.
            forceDir = col.contacts[0].normal*maxSpeed;
        }
    }

    public IEnumerator Explode()
    {
        isExploding = true;
        yield return new WaitForSeconds(.1f);
        float radius = 1.0f;
        Vector3 point = transform.position;
        float t = 0.0f;
        while (t < 1.0f)
        {
            yield return null;
            // The radius grows from 1 to 10 over about half a second. Every frame, each non-combo
            // star inside takes a hit whose score is shown at its position.
            t += Time.deltaTime*2;
            radius = Mathf.Lerp(1.0f, 10.0f, t);

            foreach (Collider col in Physics.OverlapSphere(point, radius))
            {
                StarPeg p = col.GetComponent<StarPeg>();
                if (p == null || p == this || p.IsCombo()) continue;

                int score = p.GotHit(gameObject, 1);
                LevelData.MainHUD.AddScore(score, p.transform.position);
            }
        }
        Destroy(gameObject);
    }
}
