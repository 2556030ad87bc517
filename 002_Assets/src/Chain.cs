/*
 * Destroys its own object on touching a Finish, FinishBonus or ExtraBall collider.
 */
using UnityEngine;

public class Chain : SweetMonoBehaviour {
		
	void OnCollisionEnter(Collision col){
		if (col.collider.tag == "Finish" || col.collider.tag == "FinishBonus" || col.collider.tag == "ExtraBall"){
			Destroy(this.gameObject);
		}
	}
}
