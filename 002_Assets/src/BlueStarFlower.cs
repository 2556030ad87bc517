/*
 * A peg that loses one petal per scoring ball hit and fires stars from where the petal was, one
 * more star for each petal already lost.
 */
using UnityEngine;
using System.Collections;

 [AddComponentMenu("Actual - Pegs/Special/BlueStarFlower")]
public class BlueStarFlower : NormalPeg {
	public GameObject starPeg;
	private int curPetal;
	public GameObject[] petals;
	public float shootForce = 100;
	
	public override int GotHit(GameObject hitBy, int damage) {
		int points = base.GotHit(hitBy, damage);
		if (hitBy && hitBy.tag == "Ball" && curPetal < petals.Length && points > 0) {
			StartCoroutine(RemovePetal(petals[curPetal]));
		}
		// curPetal is raised before RemovePetal first yields, so health is 4 after the first petal
		// goes.
		health = 5 - curPetal;
		return points;
	}
	
	IEnumerator RemovePetal(GameObject petal, bool shoot = true) {
		curPetal++;
		float i = 0.0f;
		if (shoot)
			StartCoroutine(Shoot(-petal.transform.up, curPetal));
		while (i < 1.0f) {
			i += Time.deltaTime;	
			petal.transform.localScale = Vector3.Lerp(petal.transform.localScale, Vector3.zero, i);
			yield return null;
		}
		petal.SetActive(false);
	}
	
	IEnumerator Shoot(Vector3 dir, int amount) {
		dir.z = 0;
		yield return new WaitForSeconds(0.05f);
		if (StarPeg.liveStars <= 19)
		{
			AudioManager.Instance.PlaySound("Star Flower Hit");
		}
		for (int i = 0; i < amount; i++) {
			// With more than 19 stars alive, each star is replaced by a puff of steam.
			if (StarPeg.liveStars > 19) {
				AudioManager.Instance.PlaySound("Star Flower Steam");
				GameObject go =	CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("StarFlowerSmoke"), transform.position, Quaternion.identity, true);
				go.transform.forward = dir;
				
				yield return new WaitForSeconds(0.4f);
			} else {
				GameObject go = (GameObject)Instantiate(starPeg, transform.position + dir * collider.bounds.extents.y, Quaternion.identity);
				// Earlier stars fly faster: with three stars, the speeds are shootForce times 12,
				// 8 and then 4.
				go.rigidbody.velocity = dir * shootForce * ((amount - i) * 4);
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
