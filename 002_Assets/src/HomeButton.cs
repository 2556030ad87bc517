/*
 * From the menu or a running tutorial, a click fades out, pans the LockerRoom camera to "Window",
 * and loads the "world" scene in the background, holding its activation until the pan finishes.
 */
using UnityEngine;
using System.Collections;

public class HomeButton : SweetMonoBehaviour
{
	void OnClick()
	{
	    if (GameStateContainer.currentState != GameState.IN_MENU && GameStateContainer.currentState != GameState.TUTORIAL_RUNNING)
            return;
        
		FadeManager.FadeOut( 0.7f );
		
		LockerRoom cam = Camera.main.GetComponent<LockerRoom>();
		if( cam != null )
		{
            cam.Pan("Window", 0.9f, UITweener.Method.EaseIn);
            cam.StartCoroutine(openWorld(cam));
        }
		// The collider is turned off so that repeated clicks cannot start another load.
		GetComponent<BoxCollider>().enabled = false;
    }

	private IEnumerator openWorld( LockerRoom cam )
	{
		bool hasPro = true;
		
        AsyncOperation load = Application.LoadLevelAsync("world");
		
		// Scene activation is held back so that the new scene only appears once cam.IsFinished()
		// reports the pan is done.
		if(hasPro) load.allowSceneActivation = false;
		
		while (!cam.IsFinished())
        {
            yield return null;
        }

		if(hasPro) load.allowSceneActivation = true;
    }
}
