/*
 * A tippable coffin that opens its lid and releases flower dust as it turns upside down. It drifts
 * back to its starting rotation once it stops spinning, and scores ball hits with a two-second
 * cooldown. ExplodingPeg calls KillCoffin.
 */
using System.Collections;
using UnityEngine;

public class Coffin : SweetMonoBehaviour
{
	public GameObject Lid;
	public int Score;
	
	private bool isResetting;
	/// <summary>
	/// Copy of the starting pose kept on a separate object, so it does not follow the coffin's
	/// movement.
	/// </summary>
	private Transform baseTransform;
	private bool hasOpened;
	private float lastSendTime;
	
	public float DustMod = 5f;
	public float VelocityThresh = 0.2f;
	public float AmountOfFlowerDust = 100f;
    private bool once = true;
	
	private FlowerDustPeg dustType = FlowerDustPeg.STANDARD;
	public float rotationSpeed = 1;
	private float waitingTime = 1.2f;

    private bool addScore = true;
	
	private void Start()
	{
		GameObject baseTransformObject = new GameObject("base transform");
		baseTransformObject.transform.position = transform.position;
		baseTransformObject.transform.rotation = transform.rotation;
		baseTransform = baseTransformObject.transform;
	}
	
	public void Update()
	{
		// dot is 1 when upside down and -1 when upright; the lid's target angle is 90 degrees
		// times (dot + 0.6)/1.4, so dot -0.1 gives about 32 degrees and 0.8 or more gives 90.
		float dot = Vector2.Dot(transform.up.normalized, -Vector2.up);
		if (dot > -0.1f && AmountOfFlowerDust > 0) {
			Lid.transform.localEulerAngles = Vector3.Lerp(Lid.transform.localEulerAngles, Vector3.Lerp(Vector3.zero, Vector3.zero + Vector3.right * 90, (dot + 0.6f)/1.4f), Time.deltaTime * 0.66f);
			if (dot > 0.5f)
			{
				// The dust amount rises from 0 at dot 0.5 to DustMod at dot 1, and the lid closes
				// once AmountOfFlowerDust runs out.
				SendFlowerDust(DustMod * (dot - 0.5f) * 2);
			}
		} else {			
			Lid.transform.localEulerAngles = Vector3.Lerp(Lid.transform.localEulerAngles, Vector3.zero, Mathf.Abs(dot) * 5 * Time.deltaTime);
		}
		if (rigidbody.angularVelocity.sqrMagnitude < VelocityThresh * VelocityThresh)
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, baseTransform.rotation, Time.deltaTime * rotationSpeed);
		}
	}
    private void OnCollisionEnter(Collision other) {
	    if(other.gameObject.tag != "Ball")
	        return;
	    if (addScore) {
            var hud = LevelData.MainHUD;
            hud.AddScore(Score, transform.position);
            StartCoroutine(ScoreCooldown());
	    }
    }

    private IEnumerator ScoreCooldown() {
        addScore = false;
        yield return new WaitForSeconds(2f);
        addScore = true;
    }

    private void SendFlowerDust(float val)
	{
        // Sends at most one batch every 0.35 seconds.
        if (Time.time < lastSendTime + 0.35)
           return;
        lastSendTime = Time.time;
		FlowerDustManager.Instance.FlowerDustCall(FlowerDustManager.GetDustValue(dustType) * val, transform);
		FlowerDustManager.Instance.SuckDustToBar();
		AmountOfFlowerDust -= val;
	}
	
	public void KillCoffin( GameObject go )
	{
		CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("CageParticle"), go.transform.position, Quaternion.identity, true);
		AudioManager.Instance.PlaySound("Cage Peg Impact");
	    var hud = LevelData.MainHUD;
		hud.AddScore(150, transform.gameObject.transform.position, true, false);
		Destroy(gameObject);
	}
}
