/*
 * Standard breakable peg that adds type-based hit sounds, flower dust, a squash animation for
 * unbreakable pegs and a combo form to the shared peg behaviour. Turning the combo on hides the
 * mesh and spawns combo graphics as a child, and IsCombo only checks whether that child exists.
 * GotHit branches on IsCombo both before and after handing off to PegBase.GotHit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NormalPeg : PegBase 
{
    GameObject comboGFX;
    public FlowerDustPeg dustType;
    public bool IsYellowPeg = false;
    bool unbrImpact;

    // Use this for initialization
    protected void Awake()
    {

    }

    /// <summary>
    /// The halo is applied after a 0.005 s wait rather than at once.
    /// </summary>
    public void SpawnAsCombo()
    {
        StartCoroutine(ToggleHaloDelayed());
    }

    protected IEnumerator ToggleHaloDelayed()
    {
        yield return new WaitForSeconds(0.005f);
        ToggleHalo(true);
    }

    /// <summary>
    /// Passing true to a peg that is already a combo returns early. Otherwise any existing combo
    /// graphics are destroyed first, so passing false strips the combo and restores the mesh and
    /// hit particles.
    /// </summary>
    public void ToggleHalo(bool on)
    {
        if (IsCombo() && on) //No need to do anything if the peg is already a combo peg.
            return;
        if (comboGFX != null) //Clean up old GFX
            Destroy(comboGFX);

        if (on)
        {
            foreach (Transform child in transform)
            {
                // Only the first child named BlendShapes or Mesh is toggled.
                if (child.name == "BlendShapes" || child.name == "Mesh")
                {
                    child.gameObject.SetActive(false);
                    break;
                }
            }
            HitParticles.gameObject.SetActive(false);

            comboGFX = (GameObject)Instantiate(LevelData.MainHUD.ComboPegGFX, transform.position, Quaternion.identity);
            comboGFX.transform.parent = transform;
            comboGFX.transform.localScale = new Vector3(1,1,1);

            // The explosion effect plays each time the combo form is applied.
            CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BOOMExplosion"), transform.position, Quaternion.identity, true);
        }
        else
        {
            HitParticles.gameObject.SetActive(true);
            foreach (Transform child in transform)
            {
                if (child.name == "BlendShapes" || child.name == "Mesh")
                {
                    child.gameObject.SetActive(true);
                    break;
                }
            }
        }
    }

    public virtual bool IsCombo()
    {
        if (comboGFX != null){
            return true;
        }
        return false;
    }

    public override int GotHit(GameObject hitBy, int damage)
    {
        // Sound choice, first match wins: combo, then normal or large, then unbreakable; other
        // types play nothing here.
        if (IsCombo())
        {
            AudioManager.Instance.PlaySound("Bonus Nut Impact");
            CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("HitFlash_ComboPeg"), transform.position, Quaternion.identity, true);
        }
        else if (pegType == PegType.NORMAL || pegType == PegType.LARGE)
        {
            AudioManager.Instance.PlaySoundPitched("Flower Impact", Random.Range(0.85f, 1.15f));
        }
        else if (pegType == PegType.UNBREAKABLE)
        {
            AudioManager.Instance.PlaySoundPitched("Bonus Nut Impact", Random.Range(0.6f, 0.8f));
            StartCoroutine(UnbreakablePegImpact());
        }

        if (dustType != FlowerDustPeg.NONE && !IsCombo())
        {
            // Dust scales with damage capped at current health, with a floor of one. Damage 5 on a
            // peg with health 2 throws 2 units; with health 0 it throws 1.
            float dustThrowMod = damage;
            if (dustThrowMod > Mathf.Max(health,1))
                dustThrowMod = Mathf.Max(health,1);
            // Exceptions from the dust call are swallowed, so a failure there does not stop the
            // hit from being scored.
            try
            {
                if (!isDestroyed && gameObject != null && transform != null)
                {
                    FlowerDustManager.Instance.FlowerDustCall(FlowerDustManager.GetDustValue(dustType) * dustThrowMod, transform);
                }
            }
            catch
            {
            }
        }

        int score = base.GotHit(hitBy, damage);

        // A combo peg whose health reaches zero is hidden at once instead of waiting for PegBase's
        // destroy timer.
        if (IsCombo() && health == 0)
        {
            gameObject.SetActive(false);
        }

        return score;
    }

    public override void KillPeg()
    {
        // EXTRA_ON_DESTROY pegs throw five times their dust value when killed, on top of any dust
        // thrown on hits.
        if (dustType == FlowerDustPeg.EXTRA_ON_DESTROY)
        {
            FlowerDustManager.Instance.FlowerDustCall(FlowerDustManager.GetDustValue(dustType) * 5f, transform);
        }

        base.KillPeg();
    }

    IEnumerator UnbreakablePegImpact()
    {
        if (unbrImpact) // May be hit again before previous impact recovery finishes
            yield break;

        unbrImpact = true;
        var rend = GetComponentInChildren<SkinnedMeshRenderer>();
        float t = 0;
        while (t < 1)
        {
            // The blend weight goes from 100 to 50 in about 0.04 s, holds for 0.15 s, then returns
            // to 100 in about 0.125 s.
            t += Time.deltaTime * 25;
            yield return null;
            rend.SetBlendShapeWeight(0, Mathf.Lerp(100, 50, t));
        }

        yield return new WaitForSeconds(0.15f);

        t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 8;
            yield return null;
            rend.SetBlendShapeWeight(0, Mathf.Lerp(50, 100, t));
        }
        unbrImpact = false;
    }
}
