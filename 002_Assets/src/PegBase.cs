/*
 * Shared peg model: the IPeg contract, the peg type and dust enums, and the abstract PegBase that
 * owns health, scoring and destruction. GotHit is the entry point: it starts a displacement nudge,
 * computes the score with GetScore before applying damage, then lowers health and advances the
 * visual state handler. Once health is zero, Update counts down destroyTime and either kills the
 * peg or queues it on the HUD's destroyedPegs list. KillPeg removes a queued peg from that list,
 * and subclasses override GotHit and KillPeg and call back into these versions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Cysavan.Extensions;

public interface IPeg
{
    GameObject GetGameObject();
    int GetScore(GameObject hitBy, int damage);
    int healthLeft();
    bool IsDestructable();
    bool IsRequired();
    bool CanBeChanged();
    bool ScheduledForKill();
    PegType GetPegType();
    int GetBaseScore();
    GameObject TransformTo(GameObject peg);
    void KillPeg();
    void RemovePeg();
    float GetBonusModifier();
    int GotHit(GameObject hitBy, int damage);
    void SetIsDestroyed();
}

public enum PegType
{
    NORMAL,
    POINT_CONSUMER,
    CHALLENGE,
    BONUS,
    SKYBLOCK,
    LARGE,
    INACTIVE,
    CASTLEPEG,
    UNBREAKABLE,
    COLLECTORPEG,
    EXTRA_TIME,
    DUMMY,
    BATNUT,
    BIGUNBREAKABLE,
    BLUESTARFLOWER,
    EXPLODING,
    FANPEG,
    FROZENPEG,
    GHOSTPEG,
    GOLDENNUT,
    GRENADE,
    HIVE,
    ICECRYSTAL,
    IRONGATE,
    LANTERN,
    RUBBER,
    SMALLCANDY,
    SNOWCLOUD,
    SPAWNBALL,
    STAR,
    VINE,
    WHIP,
    Nut,
}

public enum FlowerDustPeg
{
    NONE,
    NORMAL,
    EXTRA_ON_DESTROY,
    STANDARD,
    SUPER_DUST,
    BLUE,
}

public abstract class PegBase : SweetMonoBehaviour, IPeg
{
    /// <summary>
    /// Ordered visuals, one per damage stage; when blendShapes is set they go to the blend handler
    /// together with health.
    /// </summary>
    public GameObject[] hitStates;
    public bool blendShapes;
    public int score = 0;
    /// <summary>
    /// When set, a destructible peg pays its base score only on the hit that takes health to zero,
    /// though the hang-time bonus is still paid on every hit.
    /// </summary>
    public bool onlyScoreOnDestroy = false;
    public ParticleSystem HitParticles;
    public GameObject DeathEffect;
    /// <summary>
    /// Read by the next peg the same ball hits; see GetScore.
    /// </summary>
    public float bonusModifier;
    public bool isRequired = false;
    public bool destructible = false;

    public PegType pegType = PegType.NORMAL;
    public bool isDestroyed = false;
    protected bool addedToDestroyQueue;
    bool displaced = false;

    public int health = 2;
    public float destroyTime = 1.5f;
    public float hitDistance = 0.25f;
    /// <summary>
    /// Speed factor for the displacement nudge; at 40, each leg of the nudge lasts about 1/40 s.
    /// </summary>
    public int HitTimeModifier = 40;
    public bool canBeChanged = true;
    /// <summary>
    /// Captured in Start from the inspector value, because Update counts destroyTime itself down to
    /// zero.
    /// </summary>
    protected bool hasDestroyTime = true;
    protected bool allowDisplace = true;

    private IPegStateHandler stateHandler;
    /// <summary>
    /// Short cooldown after damage; while it is positive, hits of damage 1 do not lower health.
    /// </summary>
    private float damageTimer = -0.1f;

    // Use this for initialization
    protected virtual void Start()
    {
        // Any positive starting health makes the peg destructible, overriding the inspector flag;
        // zero or less leaves the flag as set.
        if (health > 0)
            destructible = true;

        var animation = GetComponentInChildren<Animation>();
        // Handler choice, first match wins: blend-shape states, then discrete hit states, then a
        // child Animation, otherwise a handler that does nothing.
        if (blendShapes && hitStates != null && hitStates.Length > 0)
        {
            stateHandler = new BlendStateHandler(hitStates, health);
            // The last hit state is skipped when meshes are marked dynamic.
            for (int i = 0; i < hitStates.Length - 1; i++)
            {
              hitStates[i].GetComponent<MeshFilter>().mesh.MarkDynamic();
            }
        }
        else if (hitStates != null && hitStates.Length > 0)
        {
            stateHandler = new DiscreteStateHandler(hitStates);
        }
        else if (animation)
        {
            stateHandler = new AnimationStateHandler(animation, health);
        }
        else
        {
            stateHandler = new NullPegStateHandler();
        }

        // Pegs that move themselves, or sit under a moving or rotating parent, are not displaced
        // on hit.
        if (GetComponent<MovingObject>() != null || GetComponent<RotatingObject>() != null)
        {
            allowDisplace = false;
        }

        //Makes sure moving peg objects, has the parents that has the moving objects script so we can disable
        //the jitter effect if the pegs are moving objects. (Fix for peg staying in the top down corner)
        if(transform.parent != null)
        {
            if(transform.parent.gameObject.GetComponent<MovingObject>() != null || transform.parent.gameObject.GetComponent<RotatingObject>() != null)
            {
                allowDisplace = false;
            }
        }

        hasDestroyTime = destroyTime > 0;
    }

    protected virtual void Update()
    {
        if (damageTimer > 0)
            damageTimer -= Time.deltaTime;

        // Runs once per peg, since addedToDestroyQueue stops it after the timer expires. With
        // destroyTime 1.5, the peg lingers about 1.5 s at zero health first.
        if (destructible && health <= 0 && !addedToDestroyQueue && !isDestroyed)
        {
            if (destroyTime > 0)
            {
                destroyTime -= Time.deltaTime;
            }
            else
            {
                addedToDestroyQueue = true;

                // A peg whose inspector destroyTime was zero or less is not killed here; it is
                // queued on the HUD's destroyedPegs list instead.
                if (hasDestroyTime)
                    KillPeg();
                else
                    LevelData.MainHUD.destroyedPegs.Add(this);
            }
        }
    }

    public GameObject GetGameObject()
    {
        // Returns null once the peg is marked destroyed, even though the object may still exist.
        if (isDestroyed)
            return null;

        return base.gameObject;
    }

    public int GetScore(GameObject hitBy, int damage)
    {
        if (health <= 0) // If we're already dead we shouldn't give any points back here...
            return 0;

        int bonus = 0;
        if(hitBy != null)
        {
            Ball ball = hitBy.GetComponent<Ball>();
            if(ball != null && ball.lastHitPeg != null && ball.lastHitPeg.GetBonusModifier() > 0)
            {
                //Calculate bonus score from previous hit modifier.
                //Peg score * lastHits bonusmodifier (0.2 / 0.3 / 0.5 etc)
                //Multiplied by hangtime (Capped at 5s.)
                float bonusScore = score * ball.lastHitPeg.GetBonusModifier();
                float hangTime = Mathf.Clamp(ball.hangTime, 0f, 5f);
                // Example: base score 100, previous peg's modifier 0.2 and a hang time of 7 s
                // clamped to 5 give floor(5 * 20) = 100 bonus.
                bonus = Mathf.FloorToInt(hangTime * bonusScore);
            }
        }

        // Non-destructible pegs pay the full score plus bonus on every hit.
        if (!destructible)
            return score + bonus;

        // Count the points when we're about to die, or on every hit unless points only count on death
        if (health - damage <= 0 || !onlyScoreOnDestroy)
            return score + bonus;

        // Reached only by destructible pegs with onlyScoreOnDestroy that survive this hit, so they
        // pay just the bonus.
        return bonus;
    }

    public int healthLeft()
    {
        return health;
    }

    public bool IsDestructable()
    {
        return destructible;
    }

    public bool IsRequired()
    {
        return isRequired;
    }

    public bool CanBeChanged()
    {
        return canBeChanged;
    }

    public bool ScheduledForKill()
    {
        // True as soon as health reaches zero, even while the peg is still visible during its
        // destroy timer.
        return destructible
            && health <= 0;
    }

    public PegType GetPegType()
    {
        return pegType;
    }

    public int GetBaseScore()
    {
        return score;
    }

    public virtual GameObject TransformTo(GameObject peg)
    {
        // The replacement spawns at this position; what happens to this object depends on its
        // components.
        GameObject newPeg = (GameObject)Instantiate(peg, transform.position, Quaternion.identity);
        bool adoption = false;
        foreach (var component in gameObject.GetComponents<Component>())
        {
            // Walks every component: ice eligibility carries over to the new peg, a manually
            // serialized component makes this object adopt the new peg, and every other component
            // except Transform and Rigidbody is destroyed.
            CanBeIcePeg icePegComponent = component as CanBeIcePeg;
            if (icePegComponent != null && CanBeIcePeg.TypeCanBeIced(newPeg.GetInterface<IPeg>()))
            {
                newPeg.AddComponent<CanBeIcePeg>();
                if (icePegComponent.ForceIcePeg)
                    newPeg.GetComponent<CanBeIcePeg>().ForceIcePeg = true;
            }
            else if (component is LevelSerializer.SerializeManually)
            {
                // Children are destroyed and the new peg becomes a child, so the serialized host
                // object survives.
                foreach (Transform childTransform in transform)
                    Destroy(childTransform.gameObject);
                adoption = true;
                newPeg.transform.parent = transform;
            }
            else if (component.GetType() != typeof(Transform) && component.GetType() != typeof(Rigidbody))
                Destroy(component);
        }
        // Without adoption, the new peg takes this object's parent and this object is destroyed.
        if (!adoption)
        {
            newPeg.transform.parent = transform.parent;
            Destroy(gameObject);
        }

        return newPeg;
    }

    public virtual void KillPeg()
    {
        if (isDestroyed || gameObject == null) { return; }
        // A queued peg is taken off the HUD list so it is not handled twice.
        if (addedToDestroyQueue && LevelData.MainHUD.destroyedPegs.Contains(this))
        {
            LevelData.MainHUD.destroyedPegs.Remove(this);
        }

        if (DeathEffect)
        {
            CFX_SpawnSystem.GetNextObject(DeathEffect, transform.position, transform.rotation, true);
        }

        isDestroyed = true;
        destructible = false;
        isRequired = false;
        // The peg is deactivated rather than destroyed; RemovePeg is the variant that destroys the
        // object and updates objectives.
        gameObject.SetActive(false);
    }

    public virtual void RemovePeg()
    {
        LevelData.MainHUD.addedPegCountBonus++;
        if (LevelData.MainHUD.mapSettings.Goal == LevelGoals.CollectItems)
        {
            LevelData.MainHUD.UpdateObjectivesText();
        }
        isDestroyed = true;
        destructible = false;
        if (isRequired || LevelData.MainHUD.mapSettings.Goal == LevelGoals.CompleteLevel)
        {
            LevelData.MainHUD.UpdateObjectivesText();
        }
        Destroy(gameObject);
    }

    public void SetIsDestroyed()
    {
        isDestroyed = true;
    }

    public float GetBonusModifier()
    {
        return bonusModifier;
    }

    public virtual int GotHit(GameObject hitBy, int damage)
    {
        // Inactive pegs, including ones already killed, ignore hits.
        if (!gameObject.activeSelf)
            return 0;
         
        // Only ball hits nudge the peg, and not while a nudge is already running.
        if (hitBy != null && hitBy.tag == "Ball" && !displaced)
        {
            StartCoroutine(Displace(hitBy));
        }

        if (HitParticles && !HitParticles.isPlaying)
            HitParticles.Play(true);
        // The nudge and particles still happen on a dead peg; only scoring and damage stop here.
        if (health <= 0 || (isDestroyed && hitBy == null)) { return 0; }

        // Score is computed before damage, so GetScore sees health as it was before the hit and
        // can tell whether this hit is the fatal one.
        int scoreEarned = GetScore(hitBy, damage);
        if (destructible)
        {
            // Damage-1 hits within 0.1 s of the last applied damage are ignored, while damage
            // above 1 always applies. Health is clamped at zero.
            if (damageTimer <= 0 || damage > 1)
            {
                health -= damage;
                if (health < 0) health = 0;
                stateHandler.UpdateState(health);
                damageTimer = 0.1f;
            }
        }

        // Follows the scoring rule: the peg-count bonus and objectives update happen on every hit,
        // unless points only count on destroy.
        if (health <= 0 || !onlyScoreOnDestroy)
        {
            LevelData.MainHUD.addedPegCountBonus++;
            if (isRequired || LevelData.MainHUD.mapSettings.Goal == LevelGoals.CompleteLevel)
            {
                LevelData.MainHUD.UpdateObjectivesText();
            }
        }

        FlowerDustManager.Instance.PegWasHit();

        return scoreEarned;
    }

    IEnumerator Displace(GameObject hitBy)
    {
        if (allowDisplace)
        {
            displaced = true;
            // The peg moves hitDistance against the ball's direction of travel and back, which
            // needs the ball to have a rigidbody.
            Vector3 displaceDirection = hitBy.rigidbody.velocity.normalized;
            Vector3 startPos = transform.position;
            Vector3 endPos = transform.position - (displaceDirection * hitDistance);
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * HitTimeModifier;
                transform.position = Vector3.Lerp(startPos, endPos, t);
                yield return null;
            }

            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * HitTimeModifier;
                transform.position = Vector3.Lerp(endPos, startPos, t);
                yield return null;
            }
            displaced = false;
        }
    }
}
