/*
 * A bee that creeps forward one unit per second through its rigidbody until its first collision,
 * then falls under gravity. Each collision not tagged NoHit scores 500, and hits a peg for 5.
 * Touching the extra ball scores another 2000 and removes the bee at the end of the frame.
 */
using System.Collections;
using UnityEngine;

public class ClumsyBee : SweetMonoBehaviour {
    private bool hitHead;

    private IEnumerator Start() {

        while(!hitHead) {
            rigidbody.MovePosition(transform.position + transform.forward * Time.deltaTime);
            yield return null;
        }
    }

    private void OnCollisionEnter(Collision col) {
        if(col.collider.tag == "NoHit") {
            return;
        }

        if(col.collider.tag == "Peg") {
            col.gameObject.GetComponent<PegBase>().GotHit(gameObject, 5);
        }

        if(!hitHead) {
            hitHead = true;
            rigidbody.useGravity = true;
        }

        if(col.collider.tag == "ExtraBall") {
            LevelData.MainHUD.AddScore(2000, transform.position, true, true);
            Destroy(gameObject);
        }

        LevelData.MainHUD.AddScore(500, transform.position, true, true);
    }
}
