/*
 * Drifts a GUIText label by pixel offset and world position each frame while changing its alpha.
 * The object is deactivated guiTime seconds after DisplayText is called. OnEnable restores the
 * starting color and offset, so a re-enabled label starts fresh.
 */
using System.Collections;
using UnityEngine;


[RequireComponent(typeof(GUIText))]
public class FloatingText : SweetMonoBehaviour 
{
	
	public float guiTime = 2f;
	public Vector2 delta = new Vector2(0,-2f);
	
	public float alphaDelta; 
	private Color startTextColor;
	
	private float movementSpeed = 0.02f;
	
	
	private Color textColor;
    
	
	void Awake()
	{
		// The color is captured once in Awake, so every enable restores the original alpha rather
		// than the faded one.
		startTextColor = guiText.material.color;
	}
	
	void OnEnable()
	{
		textColor = startTextColor;
		guiText.pixelOffset = Vector2.zero;
	}
	
	void Update () 
	{
		// With delta (0, -2), the text moves 2 pixels down per second. Alpha is clamped to 0..1,
		// so a negative alphaDelta fades the text out and stops at 0.
		guiText.pixelOffset += delta * Time.deltaTime;
		textColor.a += alphaDelta * Time.deltaTime;
		textColor.a = Mathf.Clamp(textColor.a, 0f, 1f);
		guiText.material.color = textColor;
		transform.position += transform.up * movementSpeed * Time.deltaTime;
	}

	public void DisplayText(string txt) 
	{
		// Adds delta.x once as a horizontal shift when the text is set.
		guiText.pixelOffset += new Vector2(delta.x, 0);
		guiText.text = txt;
		StartCoroutine(GuiDisplayTimer());
	}	
	
	private IEnumerator GuiDisplayTimer()
	{
		yield return new WaitForSeconds(guiTime);
		gameObject.SetActive(false);
	}
}
