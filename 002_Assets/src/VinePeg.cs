/*
 * Vine peg whose kind is read from its child materials in Awake. A snow vine drops snowflakes when
 * hit if no snow coroutine has started; any other hit shows a spark and plays a sound. KillPeg
 * does not destroy the object. It runs a pulse and a shrinking bounce tween whose end calls
 * KillPegFinal, which spawns the death effect, leaves the HUD's destroyed-peg list and deactivates
 * the vine.
 */
using UnityEngine;
using System.Collections;

public class VinePeg : PegBase
{
    public GameObject Spark;
    public GameObject mesh;

    private MeshRenderer[] meshes;

    private VineType vineType;

    private GameObject snowFlakePrefab;
    private float halfLength;
    private float height;

    private bool isSnowing;


    public void Awake()
    {
        meshes = GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer mr in meshes)
        {
            foreach (var material in mr.materials)
            {
                if (material.name == "Vines_Snow (Instance)")
                {
                    vineType = VineType.Snow;
                    snowFlakePrefab = GameLibrary.GetObject("Snowflake");
                    // Snowflakes spawn across the full collider width at its lower edge, with no
                    // inset margin.
                    halfLength = collider.bounds.size.x / 2;
                    height = collider.bounds.size.y / 2;
                }
                else
                {
                    vineType = VineType.Normal;
                }
            }
        }
    }

    public override int GotHit(GameObject hitBy, int damage)
    {
        if (hitBy != null)
        {
            if (vineType == VineType.Snow && !isSnowing)
            {
                StartCoroutine(InstantiateSnow(0.8f, 4));
            }
            else
            {
                Instantiate(Spark, hitBy.transform.position, Quaternion.identity);
                AudioManager.Instance.PlaySoundPitched("Flower Disappear", 1.3f + UnityEngine.Random.Range(-.1f, .1f));
            }
        }

        return base.GotHit(hitBy, damage);
    }

    public override void KillPeg()
    {
        isDestroyed = true;

        // The flower mesh pulses between 0.95 and 1.05 scale in 0.02 s ping-pong cycles, while the
        // whole vine waits 0.4 s and then bounces from 1.1 down to 0.2 over 0.5 s.
        var flowerBlend = UITweener.Begin<TweenScale>(mesh, 0.02f);
        flowerBlend.method = UITweener.Method.EaseInOut;
        flowerBlend.style = UITweener.Style.PingPong;
        flowerBlend.from = Vector3.one * 0.95f;
        flowerBlend.to = Vector3.one * 1.05f;
        var tween = UITweener.Begin<TweenScale>(gameObject, 0.5f);
        tween.method = UITweener.Method.BounceOut;
        tween.delay = 0.4f;
        tween.from = Vector3.one * 1.1f;
        tween.to = Vector3.zero + .2f * Vector3.one;
        tween.eventReceiver = gameObject;
        // The tween calls KillPegFinal by name on this object when it finishes.
        tween.callWhenFinished = "KillPegFinal";
    }

    private void KillPegFinal()
    {
        if (gameObject == null) return;

        CFX_SpawnSystem.GetNextObject(DeathEffect, transform.position, transform.rotation, true);

        // Only a peg that was queued for destruction is looked up and removed from the HUD list.
        if (addedToDestroyQueue && LevelData.MainHUD.destroyedPegs.Contains(this)) LevelData.MainHUD.destroyedPegs.Remove(this);
        AudioManager.Instance.PlaySoundPitched("Flower Disappear", 0.7f + UnityEngine.Random.Range(-.1f, .1f));
        destructible = false;
        isRequired = false;
        // The vine is deactivated rather than destroyed, after being marked neither destructible
        // nor required.
        gameObject.SetActive(false);
    }

    private IEnumerator InstantiateSnow(float time, int amount)
    {
        isSnowing = true;
        AudioManager.Instance.PlaySound("Snow Vine Hit");
        // Flakes fall every time/amount seconds with no initial delay: 0.8 s and 4 flakes give
        // spawns as the countdown passes 0.8, 0.6, 0.4 and 0.2.
        float snowTime = time / amount;
        float nextSnowTime = time;
        while (time > 0 && nextSnowTime > 0)
        {
            yield return null;
            time -= Time.deltaTime;
            if (time < nextSnowTime)
            {
                Vector3 snowPosition = new Vector3(gameObject.transform.position.x + UnityEngine.Random.Range(-halfLength, halfLength), gameObject.transform.position.y - height, gameObject.transform.position.z);
                GameObject snow = (GameObject)Instantiate(snowFlakePrefab, snowPosition, Quaternion.identity);
                snow.name = "SnowFlake";

                nextSnowTime -= snowTime;
            }
        }
    }

    /// <summary>
    /// Snowflake reads this to avoid freezing snow vines.
    /// </summary>
    public VineType GetVineType()
    {
        return vineType;
    }
}
