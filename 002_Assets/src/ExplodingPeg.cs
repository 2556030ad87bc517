/*
 * A peg that, when killed, waits half a second and then hits everything within explodeRange: ice
 * blocks are broken, coffins are killed and other pegs take explodeDamage. The gathered score is
 * multiplied by the hit count and shown as floating text. The peg then removes its collider and
 * destroys itself two seconds later.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Actual - Pegs/Special/ExplodingPeg")]
public class ExplodingPeg : NormalPeg 
{		
	public AudioClip explodeSound;
	
	public float explodeRange = 6.0f;
	public int explodeDamage = 1;
	
	public GameObject audioManagerObject;
	
	private Animator animator;
	
	private void Awake()
	{
		pegType = PegType.EXPLODING;
        base.Awake();
	}

	private new void Start()
	{
        base.Start();
		audioManagerObject = GameObject.Find("AudioManager");
		animator = GetComponentInChildren<Animator>();
	}

	public override void KillPeg()
	{
        float volume = 1.0f;
        AudioManager.Instance.PlaySoundPitched("Lamp Off", 0.8f, 0.0f, volume);
		animator.enabled = true;
		StartCoroutine(ExplodePeg());
	}

	public IEnumerator ExplodePeg()
	{
		yield return new WaitForSeconds(0.5f);
		float scoreSum = 0;
		float numHits = 0;
		
		var colliders = Physics.OverlapSphere(transform.position, explodeRange);
		foreach (Collider col in colliders)
		{
			if (col.tag == "PegEffect")
			{
				col.gameObject.GetComponent<PegIceBlock>().DestroyIcePegAndChild(gameObject);
			}

			if (col.tag == "Coffin")
			{
				col.GetComponent<Coffin>().KillCoffin(col.gameObject);
				++numHits;
				scoreSum += 150;
			}

			if (col.tag != "Peg" || col.gameObject == gameObject)
			{
				continue;
			}

			if (col.gameObject.GetComponent<SmallCandyPeg>())
				col.gameObject.GetComponent<SmallCandyPeg>().Destroy();

			IPeg peg = (IPeg)col.gameObject.GetComponent(typeof(IPeg));
			if (peg != null)
			{
				numHits++;
				scoreSum += peg.GotHit(gameObject, explodeDamage);
				// Of the pegs hit, only normal ones that end up scheduled for kill are killed
				// here.
				if (peg.ScheduledForKill() && peg.GetPegType() == PegType.NORMAL)
				{
					peg.KillPeg();
				}
			}
		}
			
		if (scoreSum > 0)
		{
			var hud = LevelData.MainHUD;
			// The multiplier is twice the hit count, kept between 1 and 30: three pegs worth 10
			// each give 30 times 6, or 180, and 15 or more hits reach the cap.
			int totalScore = Mathf.CeilToInt(scoreSum * Mathf.Clamp(numHits * 2, 1, 30));
            hud.AddScore(totalScore);

			var rotatingText = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), transform.position + Vector3.up * 2, Quaternion.identity);
			rotatingText.renderer.material.color = Color.red;
			var rt = rotatingText.GetComponent<RotatingText>();
			rt.startSize = 0.5f;
			rt.endSize = 0.8f;
			rt.lifeTime = 1.5f;
			rt.delta = new Vector3(0, 1, 0);
			rt.SetText("+" + totalScore);
		}
			
		isDestroyed = true;
		destructible = false;
		// With the collider gone, later overlap checks and collisions no longer find this peg
		// during the two-second wait.
		Destroy(collider);
		
		AudioManager.Instance.PlaySound("Dynamite Impact");
		
		yield return new WaitForSeconds(2f);
		Destroy(gameObject);
	}
}
