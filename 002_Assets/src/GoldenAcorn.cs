/*
 * Physics acorn that stays kinematic until Init releases it or a collision knocks it loose, then
 * falls. Entering a FinishBonus trigger scores through that object's BonusObject and removes the
 * acorn. Resting still for too long makes it explode.
 */
using UnityEngine;

public class GoldenAcorn : SweetMonoBehaviour {

    private Vector3 prevPos;
    private float lastTimeMoved;

    public void Init(bool addRandomForce = true) {
        // Init acts only once: after the first call the body is no longer kinematic, so later
        // calls return at once.
        if(!rigidbody.isKinematic) {
            return;
        }
        transform.parent = null;
		rigidbody.useGravity = true;
		rigidbody.isKinematic = false;
        if(addRandomForce) {
            rigidbody.AddForce(Vector3.right * Random.Range(-0.8f, 0.8f), ForceMode.Impulse);
        }

    }

    void OnTriggerEnter(Collider col) {
        if (rigidbody.isKinematic) {
            return;
        }

        if(col.gameObject.tag == "FinishBonus") {
            col.gameObject.GetComponent<BonusObject>().GotHit(transform.position, -rigidbody.velocity.normalized);
            
            Destroy(gameObject);
        }
    }

    void OnCollisionEnter(Collision col) {
        if(rigidbody.isKinematic) {
            Init(false);

            
            // Knocked loose without the random push, then pushed along the collision's relative
            // velocity, scaled by the other body's mass.
            rigidbody.AddForce(col.relativeVelocity.normalized * col.rigidbody.mass, ForceMode.Impulse);
        }

        AudioManager.Instance.PlaySoundPitched("Bonus Nut Impact", Random.Range(0.85f, 1.15f));
    }
    void Update() {
        if (rigidbody.isKinematic) {
            return;
        }

        // Stillness is only tracked while the acorn is slow, with x and y speed summing to at most
        // 1.
        if (Mathf.Abs(rigidbody.velocity.x) + Mathf.Abs(rigidbody.velocity.y) > 1f) {
            return;
        }
        

        // prevPos is not updated while the acorn moves fast, so its first slow frame counts as
        // movement and restarts the 1.5-second wait.
        if(transform.position - prevPos != Vector3.zero) {
            lastTimeMoved = Time.time;
        }
        else if(Time.time - lastTimeMoved > 1.5f) {
            CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BOOMExplosion"), transform.position, Quaternion.identity, true);
            Destroy(gameObject);
        }
        

        prevPos = transform.position;
    }
}
