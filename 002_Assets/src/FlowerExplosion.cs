/*
 * Reusable explosion effect that hides its flash after FlashTime seconds and deactivates itself
 * once Explosion is gone.
 */
using UnityEngine;

public class FlowerExplosion : SweetMonoBehaviour {

	public GameObject Flash;
	public GameObject Explosion;

	public float FlashTime = 0.5f;

	private float aliveTime = 0f;

	void OnEnable() {
		// Resets the timer on each activation, so a reused instance gets the full flash time.
		aliveTime = 0f;
	}

	// Update is called once per frame
	void Update () {
		aliveTime += Time.deltaTime;

		if (aliveTime >= FlashTime) {
			Flash.SetActive(false);
		}

		// Unity's object test treats a destroyed object as false, not just null.
		if(!Explosion) {
			gameObject.SetActive(false);
		}
	}
}
