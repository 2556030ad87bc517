/*
 * Cloud peg that, when struck by a Ball, plays a hit animation and, unless already snowing, scores
 * and drops a burst of snowflakes from its underside. Snowing is a coroutine guarded by isSnowing,
 * so hits during a burst still animate but return 0. A combo hit runs a longer twelve-flake burst
 * with the animator's isCombo flag set while it lasts.
 */
using UnityEngine;
using System.Collections;

public class SnowCloud : PegBase
{
    public int SnowflakeRange = 10;
    private GameObject snowFlakePrefab;

    public ParticleSystem[] SnowFlakeParticles;

    private float halfLength;
    private float height;
    private bool isSnowing;

    private Animator cloudAnimator;

    protected override void Start()
    {
        base.Start();
        snowFlakePrefab = GameLibrary.GetObject("Snowflake");

        foreach (ParticleSystem ps in SnowFlakeParticles)
        {
            ps.transform.rotation = Quaternion.Euler(90, 0, 0);
        }

        // Spawn spread and drop depth are half the collider size less a 0.5 margin, so a cloud 6
        // units wide spawns flakes within ±2.5 of its centre.
        halfLength = collider.bounds.size.x / 2 - 0.5f;
        height = collider.bounds.size.y / 2 - 0.5f;

        cloudAnimator = GetComponentInChildren<Animator>();
    }

    // Methode überschrieben. Braucht ball.tag
    public override int GotHit(GameObject hitBy, int damage)
    {
        if (hitBy.tag == "Ball")
        {
            AudioManager.Instance.PlaySound("SnowCloud Hit");
            cloudAnimator.SetTrigger("GotHit");
            if (!isSnowing)
            {
                StartCoroutine(InstantiateSnow(1.5f, 4));
                LevelData.MainHUD.AddScore(score, transform.position + new Vector3(0, 2, 0));
                // Only a hit that starts a burst adds score and reaches the base hit logic.
                return base.GotHit(hitBy, damage);
            }
        }
        return 0;
    }

    private IEnumerator InstantiateSnow(float time, int amount)
    {
        isSnowing = true;
        yield return new WaitForSeconds(0.5f);
        // Flakes are spaced time/amount apart: for 1.5 s and 4 flakes, spawns happen as the
        // countdown passes 1.5, 1.125, 0.75 and 0.375, after which nextSnowTime reaches 0 and the
        // loop ends.
        float snowTime = time / amount;
        float nextSnowTime = time;
        while (time > 0 && nextSnowTime > 0)
        {
            yield return null;
            time -= Time.deltaTime;
            if (time < nextSnowTime)
            {
                Vector3 snowPosition = new Vector3(gameObject.transform.position.x + UnityEngine.Random.Range(-halfLength, halfLength), gameObject.transform.position.y - height, gameObject.transform.position.z);
                snowPosition = transform.rotation * snowPosition;
                GameObject snow = (GameObject)Instantiate(snowFlakePrefab, snowPosition, Quaternion.identity);
                // Each flake is told how far it may fall before it fades.
                snow.GetComponent<Snowflake>().Range = SnowflakeRange;
                nextSnowTime -= snowTime;
            }
        }

        yield return new WaitForSeconds(0.5f);
        isSnowing = false;
    }

    public void ComboHit()
    {
        StartCoroutine(ComboHitAnimation());
    }

    private IEnumerator ComboHitAnimation()
    {
        cloudAnimator.SetBool("isCombo", true);
        yield return StartCoroutine(InstantiateSnow(4f, 12));
        cloudAnimator.SetBool("isCombo", false);
    }

    private void EnableSnowParticles(bool enable)
    {
        foreach (ParticleSystem ps in SnowFlakeParticles)
        {
            ps.enableEmission = enable;
        }
    }
}
