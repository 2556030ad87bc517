/*
 * Falling snowflake that sinks with growing speed while swaying and spinning. It fades out once it
 * has travelled Range from its start and freezes eligible pegs it touches. A freeze adds a
 * CanBeIcePeg component that builds an ice block, then the flake spawns its death effect and
 * destroys itself; the fade ends the same way.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.Extensions;

public class Snowflake : SweetMonoBehaviour
{
    public float MaxSpeed;
    public float Acceleration;
    public float Range;

    private Vector3 startPosition;
    private float squaredRange;
    private float currentSpeed;
    private float elapsedTime;

    private Vector3 angularVelocity;

    private bool isFading = false;

    public void Start()
    {
        // Comparing squared distances in Update avoids a square root each frame.
        squaredRange = Range * Range;
        startPosition = transform.position;
        angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(-100, 100));
    }

    public void Update()
    {
        // Snowflake sinks
        transform.position -= Vector3.up * currentSpeed * Time.deltaTime;
        // The sideways sway uses sin(elapsedTime * currentSpeed), so it quickens as the fall
        // accelerates.
        transform.position -= Vector3.right * Mathf.Sin(elapsedTime * currentSpeed) * Time.deltaTime;
        transform.Rotate(angularVelocity * Time.deltaTime);
        // Speed starts at zero and grows by Acceleration per second until it is capped at
        // MaxSpeed.
        currentSpeed = Mathf.Min(currentSpeed + Acceleration * Time.deltaTime, MaxSpeed);

        if ((transform.position - startPosition).sqrMagnitude >= squaredRange)
        {
            // This fires every frame past the range; the isFading check inside KillEffect lets
            // only the first run do anything.
            StartCoroutine(KillEffect());
        }

        elapsedTime += Time.deltaTime;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Peg")
        {
            // Pegs with an AcornPeg child are never iced, nor are pegs without IPeg, types
            // CanBeIcePeg rejects, or pegs with no health left.
            if (other.gameObject.FindChildByName("AcornPeg"))
            {
                return;
            }
            IPeg p = (IPeg)other.GetComponent(typeof (IPeg));

            if (p == null) return;
            
            if (!CanBeIcePeg.TypeCanBeIced(p) || p.healthLeft() == 0)
                return;

            PegBase pp = (p as PegBase);
            if (pp != null)
            {
                if (pp.GetPegType() == PegType.GHOSTPEG
                     || pp.GetPegType() == PegType.GOLDENNUT
                     || pp.GetPegType() == PegType.BIGUNBREAKABLE
                     || pp.GetPegType() == PegType.FANPEG)
                    return;

                // Snow vines are skipped so their own flakes do not freeze them.
                if (pp.GetPegType() == PegType.VINE)
                {
                    VinePeg vine = other.GetComponent<VinePeg>();
                    if (vine.GetVineType() == VineType.Snow)
                        return;
                }

            }

            other.gameObject.AddComponent<CanBeIcePeg>().InstantiateIceBlock();

            Instantiate(GameLibrary.GetObject("SnowDeathFX"), transform.position, Quaternion.identity);
            Destroy(gameObject);
        }
    }

    private IEnumerator KillEffect()
    {
        if (!isFading)
        {
            var snowflakeSprites = gameObject.FindChildByName("Snowflake");
            isFading = true;
            Color startColor = snowflakeSprites.renderer.material.color;
            Color endColor = new Color(.9f, .9f, .9f);
            float t = 0;
            for (int i = 1; i <= 3; i++)
            {
                // get whiter
                while (t < 1f)
                {
                    // Each of the three flashes runs faster. Rates of 16·i/3 give about 5.3, 10.7
                    // and 16 per second, so the first pulse to white and back takes roughly 0.375
                    // s.
                    t += Time.deltaTime * (16 * (i / 3.0f));
                    snowflakeSprites.renderer.material.color = Color.Lerp(startColor, endColor, t);
                    yield return null;
                }

                // get darker
                while (t > 0f)
                {
                    t -= Time.deltaTime * (16 * (i / 3.0f));
                    snowflakeSprites.renderer.material.color = Color.Lerp(startColor, endColor, t);
                    yield return null;
                }
            }
            Instantiate(GameLibrary.GetObject("SnowDeathFX"), transform.position, Quaternion.identity);
            Destroy(gameObject);
        }
    }
}
