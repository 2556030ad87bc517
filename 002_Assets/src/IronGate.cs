/*
 * Cage peg that ignores ordinary hits and breaks only through ComboHit. ComboHit plays a sound and
 * starts a coroutine that banks the score, opens the doors and lock, and removes the gate after a
 * delay. The overridden KillPeg adds to the HUD's peg bonus and destroys the object outright
 * instead of deactivating it.
 */
using UnityEngine;
using System.Collections;

public class IronGate : NormalPeg 
{
    Animation animation;
    public GameObject Doors;
    public GameObject Lock;

	public void Start () 
    {
        animation = GetComponentInChildren<Animation>();
	}

    /// <summary>
    /// Ball hits award nothing and skip the base hit handling, so health, displacement and hit
    /// particles are never touched here.
    /// </summary>
    public override int GotHit(GameObject hitBy, int damage)
    {
        return 0;
    }

    public void ComboHit()
    {
        AudioManager.Instance.PlaySound("Cage Peg Impact");
        StartCoroutine(DestroyCage());
    }

    IEnumerator DestroyCage()
    {
        // Score is added and then zeroed, so the gate pays out once; a later read of score gets 0.
        LevelData.MainHUD.AddScore(score, transform.position);
        score = 0;

        yield return null;

        TriggerDeathEffect();

        // The collider stays on for two seconds while the doors tween open, then goes off for the
        // last 1.5 s before KillPeg, 3.5 s after the combo hit in all.
        yield return new WaitForSeconds(2f);

        gameObject.collider.enabled = false;

        yield return new WaitForSeconds(1.5f);

        KillPeg();
    }

    public override void KillPeg()
    {
        LevelData.MainHUD.addedPegCountBonus++;
        isDestroyed = true;
        destructible = false;

        if (DeathEffect)
        {
            Instantiate(DeathEffect, transform.position, Quaternion.identity);
        }

        Destroy(gameObject, 0f);
    }

    void TriggerDeathEffect()
    {
        // Doors and Lock children are switched on before their TweenScale components start, so the
        // opening animation has something to scale.
        foreach (Transform child in Doors.transform)
        {
            child.gameObject.SetActive(true);
        }

        foreach (Transform child in Lock.transform)
        {
            child.gameObject.SetActive(true);
        }

        Doors.GetComponent<TweenScale>().enabled = true;

        foreach (TweenScale scaler in Lock.GetComponents<TweenScale>())
        {
            scaler.enabled = true;
        }
    }
}
