/*
 * A hive peg that, when hit, fires one bee projectile to each side and makes its wobble tween
 * stronger and faster. Once its health is gone, it inflates a blend shape over about one second.
 * While it still has health and moveTowardsSpeed is positive, it pulls the first ball it finds
 * within 5 units toward itself. SpawnAngryBee sets each angry bee's score and time in play.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class HivePeg : NormalPeg {
    public int AngryBeeScore;
    public int AngryBeeSpawnNumber;
    public float AngryBeeTime;

    private GameObject beeProjectile;
    private GameObject angryBeePeg;
    private SkinnedMeshRenderer hive;
    private float inflate;
    private TweenRotation tweenRot;
    private float lastHit;
    public float moveTowardsSpeed;
    private Ball firstBall;
    /// <summary>
    /// Inflation rises by 100 per second, reaching full in one second.
    /// </summary>
    private float blendSpeed = 100f; //the larger the number, the slower the peg will deflate

    protected override void Start() {
        base.Start();

        // pegType is set after base.Start runs.
        pegType = PegType.HIVE;
        beeProjectile = GameLibrary.GetObject("BeeProjectile");
        angryBeePeg = GameLibrary.GetObject("AngryBeePeg");
        hive = GetComponentInChildren<SkinnedMeshRenderer>();
        tweenRot = GetComponentInChildren<TweenRotation>();
    }

    public void SpawnAngryBee() {
        float radius = 1.5f;

        for(int i = 0; i < AngryBeeSpawnNumber; i++) {
            // Each bee appears at a random angle on a circle of radius 1.5 around the hive. It
            // stays for a random time within one second of AngryBeeTime.
            float angle = UnityEngine.Random.value * 2 * Mathf.PI;

            float x = Mathf.Cos(angle) * radius;
            float y = Mathf.Sin(angle) * radius;

            GameObject angryBee = (GameObject)Instantiate(angryBeePeg, transform.position + new Vector3(x, y, 0), Quaternion.identity);
            AngryBeePeg script = angryBee.GetComponent<AngryBeePeg>();
            script.Score = AngryBeeScore;
            script.TimeInPlay = UnityEngine.Random.Range(AngryBeeTime - 1, AngryBeeTime + 1);
        }
    }

    protected override void Update() {
        if(healthLeft() <= 0 && inflate < 100 && gameObject.activeSelf) {
            inflate += blendSpeed * Time.deltaTime;
            if(inflate > 100) {
                inflate = 100;
            }

            hive.SetBlendShapeWeight(0, inflate);

        } else if(moveTowardsSpeed > 0) {

            if(firstBall == null) {
                // The first Ball found is cached and not looked up again while it exists.
                firstBall = FindObjectOfType<Ball>();
            } else if(Vector3.Distance(firstBall.rigidbody.position, rigidbody.position) <= 5f) {
                // The ball moves up to moveTowardsSpeed units per frame, whatever the frame time.
                firstBall.rigidbody.position = Vector3.MoveTowards(firstBall.rigidbody.position, rigidbody.position, moveTowardsSpeed);
            }
        }

        base.Update();
    }

    public override int GotHit(GameObject hitBy, int damage) {

        // Hits within 0.5 seconds of the last effect still do damage but fire no bees.
        if(Time.time - lastHit < 0.5) {
            return base.GotHit(hitBy, damage);
        }
        lastHit = Time.time;

        float range = 3;

        Instantiate(beeProjectile, transform.position + Vector3.right * range, Quaternion.identity);
        GameObject secondBee = (GameObject)Instantiate(beeProjectile, transform.position + Vector3.right * -range, Quaternion.identity);
        // The default rotation sends the first projectile along +x. Looking backward turns the
        // second one's right axis to −x.
        secondBee.transform.rotation = Quaternion.LookRotation(Vector3.back);
        AudioManager.Instance.PlaySound("Bee Hive Impact");

        // Each hit doubles the tween angles and halves its duration. After three hits the swing is
        // 8 times wider and 8 times faster.
        tweenRot.from = new Vector3(tweenRot.from.x * 2, tweenRot.from.y * 2, tweenRot.from.z * 2);
        tweenRot.to = new Vector3(tweenRot.to.x * 2, tweenRot.to.y * 2, tweenRot.to.z * 2);
        tweenRot.duration = tweenRot.duration / 2;

        return base.GotHit(hitBy, damage);
    }
}
