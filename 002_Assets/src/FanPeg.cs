/*
 * A peg that switches its air stream on or off when a ball hits it. Start hands the power, the
 * reach and itself to the AirStream script before it applies the initial On setting. The AirStream
 * later calls RestartFan to stop the fan for two seconds, and SpecialCombo reverses the stream's
 * direction.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Actual - Pegs/Special/FanPeg")]
public class FanPeg : NormalPeg
{
	public GameObject AirStream;
	public bool On = false;
	public float FanPower;
	public float Endpoint;
	private FanState fanState;
	private Animation rotorAnimation;
	private AirStream airStreamScript;
	private ParticleSystem fanParticle;
	private bool Switching;
	
	public void Start()
	{
		airStreamScript = AirStream.GetComponent<AirStream>();
		airStreamScript.InitFan(FanPower, Endpoint, this);
		rotorAnimation = gameObject.GetComponentInChildren<Animation>();
		fanParticle = GetComponentInChildren<ParticleSystem>();
		AirStream.SetActive(false);
		rotorAnimation.Stop();
		if (On)
			TurnOnFan();
		else
			TurnOffFan();
	}
	
	public override int GotHit(GameObject hitBy, int damage)
	{
		if (hitBy.tag == "Ball")
		{
			StartCoroutine(SwitchingFan());
			GameObject effect = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("HitFlash"), gameObject.transform.position,
				                    Quaternion.identity, true);
			var hud = LevelData.MainHUD;
			hud.AddScore(score, transform.position + new Vector3(0,2,0));
			return base.GotHit(hitBy, damage);
		}
		
		// Hits from anything other than a ball neither switch the fan nor score.
		return 0;
	}
	
	IEnumerator SwitchingFan()
	{
		// A half-second lockout, so hits that land within it do not flip the fan back.
		if (Switching)
			yield break;
		Switching = true;
		// A fan in Combo state is treated as off and goes back to blowing forward.
		if (this.fanState == FanState.Off || this.fanState == FanState.Combo)
			TurnOnFan();
		else
			TurnOffFan();
		yield return new WaitForSeconds(0.5f);
		Switching = false;
	}
	
	public void TurnOnFan()
	{
		this.fanState = FanState.On;
		airStreamScript.BlowingBackwards = false;
		AirStream.SetActive(true);
		rotorAnimation.Play();
		rotorAnimation["Take 001"].speed = 2.5F;
		fanParticle.enableEmission = true;
	}
	
	public void TurnOffFan()
	{
		this.fanState = FanState.Off;
		// Trails already spawned are destroyed, so none linger while the stream is inactive.
		airStreamScript.ResetWindEffect();
		airStreamScript.BlowingBackwards = false;
		AirStream.SetActive(false);
		rotorAnimation.Stop();	
		fanParticle.enableEmission = false;
	}
	
	public void RestartFan()
	{
		TurnOffFan();
		Invoke("TurnOnFan", 2.0f);
	}
	
	public void SpecialCombo()
	{
		this.fanState = FanState.Combo;
		// Only the direction and the state change here; the stream's active state is left as it
		// is.
		airStreamScript.BlowingBackwards = true;
		var hud = LevelData.MainHUD;
		hud.AddScore(1000);
		
		var rotatingText = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), transform.position + Vector3.up * 3, Quaternion.identity);
		rotatingText.renderer.material.color = Color.red;
		var rt = rotatingText.GetComponent<RotatingText>();
		rt.startSize = 0.2f;
		rt.endSize = 0.5f;
		rt.lifeTime = 1.5f;
		rt.delta = new Vector3(0, 1, 0);
		rt.SetText("+1000");
	}
	
	public void DestroyPeg()
	{
		Destroy(gameObject);
	}
}
