/*
 * A ghost that holds a blue peg or a golden nut inside it. It must be hit several times, and after
 * each hit it flies to the next of its WayPoints, growing more transparent as its health falls.
 * While it is flying, the invincible flag blocks further ball triggers. Once health is below 2, it
 * releases the trapped peg and removes itself a few seconds later. A hit that follows a combo peg
 * or a bat nut deals enough damage to finish it in one go. Health, the golden-nut flag and the
 * waypoint ids are saved and restored as JSON.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GhostPeg : PegBase, LevelSerializer.SerializeManually {
    public List<int> WaypointIds { get; set; }

    public Transform[] WayPoints;
    public NormalPeg TrappedPeg;
    public bool TrappedPegIsGoldenNut = false;
    private GoldenNutPeg goldenNutPeg;

    private int maxHealth;
    /// <summary>
    /// Index into WayPoints of the next destination; it wraps back to 0.
    /// </summary>
    private int curPos;
    private bool invincible = false;

    public float MinAlpha = 0.25f;
    public float MaxAlpha = 0.6f;

    public GameObject Ghost;
    public GameObject AliveParticles;
    public GameObject DeathParticles;

    protected override void Start() {
        allowDisplace = false;
        SetUpTrappedPeg();
        // Health as it is at Start; Teleport uses it as the full-health reference for the alpha
        // fade.
        maxHealth = health;

        base.Start();
    }

    private void SetUpTrappedPeg() {
        if(TrappedPegIsGoldenNut) {
            goldenNutPeg = ((GameObject)Instantiate(GameLibrary.GetObject("GoldenNut"), transform.position, Quaternion.identity)).GetComponent<GoldenNutPeg>();
            goldenNutPeg.transform.parent = transform;
            goldenNutPeg.IsGhostPeg = true;
            goldenNutPeg.gameObject.GetComponent<SphereCollider>().enabled = false;
            // The held nut stays kinematic. IsGhostPeg keeps GoldenNutPeg.Update from resuming its
            // physics until Teleport releases it.
            goldenNutPeg.gameObject.GetComponent<Rigidbody>().isKinematic = true;
            goldenNutPeg.transform.localPosition = Vector3.zero;
        } else {
            TrappedPeg = ((GameObject)Instantiate(GameLibrary.GetObject("BluePeg"), transform.position, Quaternion.identity)).GetComponent<NormalPeg>();
            TrappedPeg.transform.parent = transform;
            TrappedPeg.gameObject.GetComponent<SphereCollider>().enabled = false;
            TrappedPeg.transform.localPosition = Vector3.zero;
        }        
    }

    public override int GotHit(GameObject hitBy, int damage) {
        int score = 0;
        Ball ball = hitBy.GetComponent<Ball>();

        // If the ball's previous peg was a bat nut or any non-null HUD combo peg, the hit becomes
        // a combo hit.
        if(ball != null && ball.lastHitPeg != null) {

            if(ball.lastHitPeg.GetPegType() == PegType.BATNUT) {
                return ComboHit(hitBy);
            }

            for(int i = 0; i < LevelData.MainHUD.comboPeg.Length; i++) {

                if(LevelData.MainHUD.comboPeg[i] == null) {
                    continue;
                }

                if(ball.lastHitPeg.GetGameObject() == LevelData.MainHUD.comboPeg[i]) {
                    return ComboHit(hitBy);
                }
            }
        }

        // A normal hit always applies 1 damage, whatever damage was passed in.
        score = base.GotHit(hitBy, 1);
        StartCoroutine(Teleport());
        return score;
    }

    public int ComboHit(GameObject hitBy) {
        int score = 0;
        // With health 4 this gives 3 damage. With health 1 it gives 0, so there is no hit, no
        // combo text and no teleport.
        int dmg = Mathf.Abs(1 - health);        

        if(dmg > 0) {
            score = base.GotHit(hitBy, dmg);
            StartCoroutine(PríntSpecialComboText());
        }

        return score;
    }

    private IEnumerator PríntSpecialComboText() {
        CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("SpecialCombo"), transform.position - Vector3.forward * 2f + Vector3.up * 2f, Quaternion.identity, true);
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(Teleport());
    }

    public void InitialTeleport() {
        StartCoroutine(Teleport());
    }

    private IEnumerator Teleport() {
        if(WayPoints.Length < 1) {
            yield break;
        }

        // Reparenting to the waypoint keeps the world position, so localPosition becomes the
        // offset from the waypoint. The curve below eases that offset back to zero.
        transform.parent = WayPoints[curPos];
        yield return new WaitForSeconds(0.15f); // wait for particles to fade out
        // The fade goes from MaxAlpha toward MinAlpha, and Lerp clamps the factor to 0–1. With
        // maxHealth 3 and health 2, the factor is |4 − 2| / 3 ≈ 0.67, giving an alpha of about
        // 0.37.
        float curAlpha = Mathf.Lerp(MaxAlpha, MinAlpha, (float)Mathf.Abs((maxHealth + 1) - health) / maxHealth);

        foreach(Renderer r in GetComponentsInChildren<Renderer>(true)) {
            if(!r.material.HasProperty("_Color")) {
                continue;
            }

            Color c = r.material.color;
            c.a = curAlpha;
            r.material.SetColor("_Color", c);
        }

        float t = 0;
        // The control point is halfway along the path, pushed 1 unit forward and 8–18 units down,
        // so the ghost swoops below its route. t reaches 1 in about 0.6 seconds and is eased with
        // smoothstep.
        Vector3 controlPoint = Vector3.Lerp(Vector3.zero, transform.localPosition, 0.5f) + Vector3.forward + Vector3.down * (UnityEngine.Random.Range(8f, 18f));
        Vector3 start;
        start = transform.localPosition;
        
        while(t < 1f) {
            t += Time.deltaTime / 0.6f;
            float time = t*t*(3f-2f*t);
            transform.localPosition = (1 - time) * (1 - time) * start + 2 * t * (1 - time) * controlPoint + time * time * Vector3.zero;
            yield return null;
        }

        transform.localPosition = Vector3.zero;
        curPos++;

        if(curPos == WayPoints.Length) {
            curPos = 0; // reset
        }

        if(health < 2) {
            AliveParticles.GetComponent<ParticleSystem>().enableEmission = false;

            foreach(ParticleSystem p in AliveParticles.GetComponentsInChildren<ParticleSystem>()) {
                p.enableEmission = false;
            }

            yield return new WaitForSeconds(0.3f);
            DeathParticles.SetActive(true);
            TweenScale t2 = TweenScale.Begin(Ghost, 1.1f, Vector3.zero);
            t2.method = UITweener.Method.BounceIn;            
           
            if(TrappedPegIsGoldenNut) {
                goldenNutPeg.transform.parent = transform.parent;
                // The nut's savedPosition is set here because, once IsGhostPeg is false,
                // GoldenNutPeg.Update calls ResumePeg, which moves the nut to savedPosition.
                goldenNutPeg.savedPosition = goldenNutPeg.transform.position;
                goldenNutPeg.gameObject.GetComponent<SphereCollider>().enabled = true;
                goldenNutPeg.IsGhostPeg = false;
            } else {
                TrappedPeg.transform.parent = transform.parent;
                TrappedPeg.GetComponent<SphereCollider>().enabled = true;
            }

            yield return new WaitForSeconds(3f);
            // The ghost is removed 3 seconds after its death effects start.
            DestroyObject(this.gameObject);
        }

        // Clearing the flag lets OnTriggerEnter accept the next ball.
        invincible = false;
    }

    private void OnTriggerEnter(Collider col) {
        if(invincible) {
            return;
        }

        // Only balls count. A ghost below health 2 is already on its way to release its peg.
        if(col.gameObject.tag != "Ball" || health < 2) {
            return;
        }

        invincible = true;
        int score = GotHit(col.gameObject, 1);
        LevelData.MainHUD.AddScore(score, transform.position);
    }

    public JObject Serialize() {
        JObject jsonObj = new JObject();
        jsonObj.Add(new JProperty("health", health));
        jsonObj.Add(new JProperty("TrappedPegIsGoldenNut", TrappedPegIsGoldenNut));
        JArray wayPointArr = new JArray();

        if(WaypointIds != null) {
            foreach(int id in WaypointIds) {
                wayPointArr.Add(id);
            }
        }

        // Deserialize expects "wayPoints" to be present and reads ids from it.
        jsonObj.Add(new JProperty("wayPoints", wayPointArr));
        return jsonObj;
    }

    public void Deserialize(JObject jo) {
        // Health must be present. The golden-nut flag is optional and keeps its current value when
        // absent.
        health = (int)jo["health"];

        if(jo["TrappedPegIsGoldenNut"] != null) {
            TrappedPegIsGoldenNut = (bool)jo["TrappedPegIsGoldenNut"];
        }

        JArray nodes = (JArray)jo["wayPoints"];

        // Any earlier ids are replaced, not merged.
        WaypointIds = new List<int>();

        foreach(JToken jobj in nodes) {
            WaypointIds.Add((int)jobj);
        }
    }
}
