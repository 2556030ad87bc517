/*
 * Shows a pointer that bobs at a fixed viewport position. Start records its viewport coordinates
 * unless overridden and hides the renderer; Run reveals it and moves it each frame.
 */
using UnityEngine;
using System.Collections;

public class TutorialPointerHelper : VisualTutorialAid
{
	public string name = "pointer";
	public bool AutoLoad;
	public float viewPortX;
	public float viewPortY;
	public float cameraZ;
	public bool overrideX;
	public bool overrideY;
	
	public override string Name
	{
        get
        {
		    return name;
        }
	}

	void Start()
	{
		Vector3 viewport = Camera.main.WorldToViewportPoint(transform.position);
		if(!overrideX)
			viewPortX = viewport.x;
		if(!overrideY)
			viewPortY = viewport.y;
		
		renderer.enabled = false;
		
		if(AutoLoad)
		{
			Init();
		}
	}
	
	public override void Init()
	{
		StartCoroutine(Run());
	}
	
	public override void End()
	{
        Destroy(gameObject);
	}
	
	private IEnumerator Run()
	{
		renderer.enabled = true;
		Vector3 baseWorldPos = Camera.main.ViewportToWorldPoint(new Vector3(viewPortX,viewPortY, cameraZ));
		
		while(true)
		{
			// Slides from the base point 2 units opposite transform.up and back, one round trip
			// per second.
			transform.position = Vector3.Lerp(baseWorldPos, baseWorldPos - transform.up * 2, Mathf.PingPong(Time.time *2, 1) );
			yield return null;
		}
	}
}
