/*
 * Animates a floating text label. SetText scales it from startSize toward endSize of its scale,
 * moves it to depth TEXT_Z and captures the material colour. Update then grows, drifts, spins for
 * spinTime, fades by alphaDelta per second and destroys the object once lifeTime runs out.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class RotatingText : SweetMonoBehaviour {
	
	public static float TEXT_Z = 45;

	public float lifeTime = 1;
	public float spinTime = 1;
	private float lifeTimeInstance = 0;
	private float spinTimeInstance = 0;
	
	public float startSize;
	public float endSize;
	public float alphaDelta;
	public Vector3 rotateAround = Vector3.right;
	public float spinSpeed = 10;
	public Vector3 delta = new Vector3(0, 0, 0);
	public float movementSpeed = 1;
	public bool moveLocalUp = false;
	
	private TextMesh text;
	
	private Vector3 maxScale = Vector3.zero;
	
	private Color textColor;
	
	// Use this for initialization
	private void OnEnable () {	
		if(text == null)
			text = GetComponent<TextMesh>();
		// The reset to unit scale makes SetText's sizes absolute: endSize 2 and startSize 0.5
		// start the label at 0.5 with a cap of 2.
		transform.localScale = new Vector3(1,1,1);
	}
		
	/// <summary>
	/// Must run after enabling: until it does, lifeTimeInstance is 0, so the first Update destroys
	/// the object.
	/// </summary>
	public void SetText(string txt)
	{
		maxScale = transform.localScale * endSize;
		transform.localScale *= startSize;
		lifeTimeInstance = lifeTime;
		spinTimeInstance = spinTime;		
		text.text = txt;
		transform.position = new Vector3(transform.position.x,transform.position.y, TEXT_Z);
		textColor = renderer.material.color;
	}
	
	// Update is called once per frame
	void Update () {	
		lifeTimeInstance -= Time.deltaTime;
		spinTimeInstance -= Time.deltaTime;
		
		// Only the x component is compared, and reaching the cap snaps to it; below that, Slerp
		// with a deltaTime factor eases toward the cap.
		if (transform.localScale.x >= maxScale.x) 
			transform.localScale = maxScale;
		else
			transform.localScale = Vector3.Slerp (transform.localScale, maxScale, Time.deltaTime);
		
		if(moveLocalUp)
		{
			transform.position += transform.up * movementSpeed * Time.deltaTime;
		}else
		{
			transform.position += delta.normalized * movementSpeed * Time.deltaTime;
		}
		
		
		if(spinTimeInstance > 0)			
		{				
			transform.Rotate(rotateAround, spinSpeed * Time.deltaTime);
		}
		
		// A negative alphaDelta fades out; the clamp keeps alpha within 0 to 1.
		textColor.a += alphaDelta*Time.deltaTime;
		textColor.a = Mathf.Clamp(textColor.a, 0, 1);
		renderer.material.color = textColor;
		
		if(lifeTimeInstance <= 0)
		{
			Destroy(gameObject);
		}
	}
}
