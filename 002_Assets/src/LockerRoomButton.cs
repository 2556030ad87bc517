/*
 * On click, disables its collider, fades out and starts loading the "locker_room" scene
 * asynchronously.
 */
using UnityEngine;

public class LockerRoomButton : SweetMonoBehaviour
{
	void OnClick()
	{
        collider.enabled = false;
		
		FadeManager.FadeOut( 0.7f );
		
		Application.LoadLevelAsync("locker_room");
    }

    private void openLockerroom()
    {
        Application.LoadLevel("locker_room");
    }
}
