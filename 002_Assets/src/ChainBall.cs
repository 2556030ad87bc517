/*
 * Groups several balls: Spin gives them alternating impulses, and the group destroys itself once
 * every ball is gone.
 */
using UnityEngine;

public class ChainBall : SweetMonoBehaviour {
	
	public Ball[] Balls;
	private int NumBalls;
	
	void Start() {
		NumBalls = Balls.Length;
	}
	
	// Remove the GameObject if all balls are gone
	void Update() {
		for(int i = 0; i < NumBalls; i++) {
			if(Balls[i] != null)
				return;
		}
		
		// Else, self destruct
		Destroy(this.gameObject);
	}
	
	public void Spin() {
		Spin(Vector3.up, 75.0f);
	}
	
	public void Spin(Vector3 dir, float force) {
		for(int i = 0; i < Balls.Length; ++i) {
			Ball ball = Balls[i];
			
			Vector3 lateral = dir * force;
			// Even indices push along dir and odd ones against it, each 1.25 times weaker: 75,
			// then -60, then 48.
			lateral = i % 2 == 0 ? lateral : lateral *= -1.0f;

			if(Time.timeScale < 1)
				lateral = lateral / 2.0f;
			
			ball.rigidbody.AddForce(lateral, ForceMode.Impulse);
			
			force /= 1.25f;
		}
	}
}
