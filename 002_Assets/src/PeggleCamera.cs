/*
 * Drives the game camera's slow-motion zoom. While the state is a slow-motion state and a
 * trackObject is set, the first frame drops Time.timeScale to 0.05, lowers volumes and starts the
 * slow-motion audio. Later frames narrow the field of view of both cameras toward minFOV and turn
 * toward the tracked object. In other states the view widens back to the platform's target and the
 * rotation eases back to where it started, while exitSlowmo restores the volumes. allowZoom blocks
 * a new zoom until the view has widened fully.
 */
using UnityEngine;

public class PeggleCamera : SweetMonoBehaviour {
    public static bool SkipSlowmo = false;
    /// <summary>
    /// Field-of-view limits in degrees; maxFOVPortrait is used only on devices held in portrait.
    /// </summary>
    private const int maxFOV = 40;
    private const int maxFOVPortrait = 60;
    private const int minFOV = 7;
    public static float GameObjectZ = 49.5f;
    public AudioSource slowmoSound;
    public AudioSource slowmoStartSound;
    public AudioSource slowmoEndSound;

    public Camera EffectCamera;

    [System.NonSerialized]
    public GameObject trackObject = null;

    public float maxYaw = 1.5f;
    public float maxPitch = 1.5f;
    private float rotationX = 0f;
    private float rotationY;
    private Quaternion originalRotation;
    private bool allowZoom = true;

    // Use this for initialization
	void Start () {
        SkipSlowmo = false;
		rotationX = 0f;
		originalRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
        Quaternion to;
        if (GameStateContainer.currentState == GameState.RUNNING_SLOWMO || GameStateContainer.currentState == GameState.RUNNING_SLOWMO_SPECIAL) {
            if (trackObject != null && allowZoom) {
                if (Time.timeScale == 1f) {
                    Time.timeScale = 0.05f;
                    // Scaling fixedDeltaTime with timeScale keeps physics at 50 steps per real
                    // second: 0.02 × 0.05 = 0.001 game seconds per step.
                    Time.fixedDeltaTime = 0.02f * Time.timeScale;
                    MusicManager.Instance.SetVolume(0.25f);
                    if(!AudioManager.IsMuted) {
                        AudioManager.Instance.SetVolume(0.25f);
                        slowmoStartSound.Play();
                        slowmoSound.Play();
                    }
                } else {
                    if (camera.fieldOfView > minFOV) {
                        // At 650 degrees per game second, narrowing from 40 to 7 takes about 0.05
                        // game seconds, roughly one real second at timeScale 0.05.
                        camera.fieldOfView = EffectCamera.fieldOfView = camera.fieldOfView - 650 * Time.deltaTime;
                    } else {
                        camera.fieldOfView = EffectCamera.fieldOfView = minFOV;
                    }
                    to = Quaternion.LookRotation(trackObject.transform.position - this.transform.position);
                    this.transform.rotation = Quaternion.Slerp(this.transform.rotation, to, Time.deltaTime * 35);
                }
                // Returning here skips the widening and rotation reset below.
                return;
            }
        }
        if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE) {
            // In bonus mode zooming is blocked and timeScale is left as it is; only fixedDeltaTime
            // follows it.
            allowZoom = false;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        } else {
            // Leaving slow motion while not paused restores time, and allowZoom stays false until
            // the view has widened back to the target.
            if (Time.timeScale != 1 && !LevelData.MainHUD.PauseScreenScript.IsPaused) {
                exitSlowmo();
                allowZoom = false;
                Time.timeScale = 1;
                Time.fixedDeltaTime = 0.02f * Time.timeScale;
            }
            if (camera.fieldOfView >= getCurrentFOV()) 
            {
                allowZoom = true;
            }
        }
        if (camera.fieldOfView < getCurrentFOV()) {
            // Widens at 30 degrees per second, so going from 7 back to 40 takes about 1.1 seconds.
            camera.fieldOfView = EffectCamera.fieldOfView = camera.fieldOfView + 30 * Time.deltaTime;
        } else {
            camera.fieldOfView = EffectCamera.fieldOfView = getCurrentFOV();
            // Runs every frame once the view is fully wide, but exitSlowmo does nothing unless the
            // slow-motion loop is still playing.
            exitSlowmo();
        }
        this.transform.rotation = Quaternion.Slerp(this.transform.rotation, originalRotation, Time.deltaTime * 2.5f);
	}

    private void exitSlowmo()
    {
        if (!slowmoSound.isPlaying)
        {
            return;
        }

        MusicManager.Instance.SetVolume(1f);
        AudioManager.Instance.SetVolume(1f);
        slowmoSound.Stop();
        if (!AudioManager.IsMuted)
        {
            slowmoEndSound.Play();
        }
    }

    private float getCurrentFOV()
    {
        // Web player, editor and Windows player always use the landscape value.
        if (Application.isWebPlayer || Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer) { return maxFOV; }
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            return maxFOV;
        }
        else
        {
            return maxFOVPortrait;
        }
    }

    /// <summary>
    /// Maps the pointer's offset from screen centre to yaw and pitch: the offset runs from about
    /// -0.5 to 0.5, so with maxYaw 1.5 the yaw spans about ±0.75 degrees.
    /// </summary>
    private void nudgeCameraWithPointer()
	{
		float x = ((Input.mousePosition.x - (Screen.width / 2)) / (Screen.width));
		rotationX = maxYaw * x;
		rotationX = Mathf.Clamp(rotationX, -maxYaw, maxYaw);
	
		
		
		float y = ((Input.mousePosition.y - (Screen.height / 2)) / (Screen.height));
		rotationY = maxPitch * y;
		rotationY = Mathf.Clamp(rotationY, -maxPitch, maxPitch);
		
		
		Quaternion yQuaternion = Quaternion.AngleAxis( rotationX, Vector3.up );
		Quaternion xQuaternion = Quaternion.AngleAxis( rotationY, Vector3.left );

		transform.localRotation = originalRotation * yQuaternion * xQuaternion ;
	}
}
