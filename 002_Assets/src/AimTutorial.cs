/*
 * Steers the cannon toward an on-screen hand graphic each frame so the player sees how aiming
 * works, then swaps between hand, press and hit hints as the tutorial moves on. Start hides all
 * three hint objects and forces the cannon's trajectory display. StartTutorial masks the scene
 * except the cannon and the trajectory object, and shows the hand, which Update then follows.
 * ShowPressTutorial, ShowHitTutorial and Stop change which hint is visible and rebuild or release
 * masks through MaskingHelper, so each step clears the previous step's mask first.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Cysavan.Extensions;

public class AimTutorial : SweetMonoBehaviour
{
    public GameObject Hand;
    
    public GameObject HandPress;
    
    public GameObject tutorialAnimation;

    /// <summary>
    /// Last aim point sent to the cannon; Update lerps away from it, so this starting value is
    /// where the first smoothed aim begins.
    /// </summary>
    private Vector3 prevAim = new Vector3(0f, 0f, 49f);
    
    private PeggleCannon cannon;
    
    private Vector3 cannonPos;
    
    private Camera guiCamera;
    
    private bool tutorialStarted;
    
    private DialogueBox tut;

    public void Start()
    {
        this.Hand.SetActive(false);
        this.HandPress.SetActive(false);
        this.tutorialAnimation.SetActive(false);
        // The hand is drawn by a GUI camera found up the hierarchy, so Update projects it with
        // that camera before converting back with the main camera.
        this.guiCamera = base.gameObject.GetComponentInParents<Camera>();
        this.cannon = UnityEngine.Object.FindObjectOfType<PeggleCannon>();
        this.cannonPos = Camera.main.WorldToViewportPoint(this.cannon.transform.position);
        // Keeps the trajectory shown during the hand stage; Stop and ShowPressTutorial turn it off
        // again.
        this.cannon.forceTrajectory = true;
    }
    
    public void StartTutorial()
    {
        List<GameObject> list = new List<GameObject>();
        list.Add(this.cannon.gameObject);
        list.Add(GameObject.Find("Vector Trajectory"));
        // Only the cannon and the trajectory object are handed to the mask, keeping focus on
        // aiming.
        MaskingHelper.CreateMask(Camera.main, list, "Default", null);
        this.tut = UnityEngine.Object.FindObjectOfType<DialogueBox>();
        // The dialogue's background layer is hidden while the hand stage runs and switched back on
        // by the press and hit steps.
        if (this.tut != null)
        {
            this.tut.BGAlphaLayer.SetActive(false);
        }

        this.Hand.SetActive(true);
        // Update stays idle until this is set, even if a hint object is already active.
        this.tutorialStarted = true;
    }
    
    public void Stop()
    {
        // If the hit animation is up, only it is hidden, and the hand hints and forced trajectory
        // are left as they are; masks are released in both branches.
        if (!this.tutorialAnimation.activeSelf)
        {
            this.cannon.forceTrajectory = false;
            this.Hand.SetActive(false);
            this.HandPress.SetActive(false);
        }
        else
        {
            this.tutorialAnimation.SetActive(false);
        }
        MaskingHelper.ReleaseAll();
    }
    
    public void ShowPressTutorial()
    {
        // Returning early stops repeated calls from releasing and rebuilding the mask once the
        // press hint is showing.
        if (this.HandPress.activeSelf)
        {
            return;
        }
        if (this.tut != null)
        {
            this.tut.BGAlphaLayer.SetActive(true);
        }
        MaskingHelper.ReleaseAll();
        this.cannon.forceTrajectory = false;
        this.Hand.SetActive(false);
        this.HandPress.SetActive(true);

        List<GameObject> list = new List<GameObject>();
        // Passes an empty list, so unlike the other steps no scene object is handed to
        // MaskingHelper.
        MaskingHelper.CreateMask(Camera.main, list, "Default", null);
    }
    
    public void ShowHitTutorial()
    {
        DialogueBox.ShowDialogue(TutorialInvokeTypes.First_time_level_one_second, 0.25f);
        // Invoke looks the method up by its string name, so renaming showTutorialAnimation would
        // quietly stop the animation from appearing.
        base.Invoke("showTutorialAnimation", 0.25f);
    }
    
    private void showTutorialAnimation()
    {
        if (this.tut != null)
        {
            this.tut.BGAlphaLayer.SetActive(true);
        }
        this.tutorialAnimation.SetActive(true);
        // The game state is set to PAUSED while the hit animation is shown.
        GameStateContainer.currentState = GameState.PAUSED;
        List<GameObject> list = new List<GameObject>();
        list.Add(this.cannon.gameObject);
        MaskingHelper.CreateMask(Camera.main, list, "Default", null);
    }
    
    public void Update()
    {
        // Nothing to steer when no hint is visible.
        if (!this.Hand.activeSelf && !this.tutorialAnimation.activeSelf && !this.HandPress.activeSelf)
        {
            return;
        }
        if (!this.tutorialStarted)
        {
            return;
        }
        // Reaching bonus mode ends the tutorial at once.
        if (GameStateContainer.currentState == GameState.WIN_BONUS_MODE)
        {
            this.Stop();
            return;
        }
        Vector3 position = this.guiCamera.WorldToScreenPoint(this.Hand.transform.position);
        // The z is replaced with the gameplay depth so ScreenToWorldPoint returns a point on the
        // plane the cannon aims in.
        position.z = PeggleCamera.GameObjectZ;
        // The factor Time.deltaTime * 7 at 60 fps is about 0.117, so each frame closes roughly 12%
        // of the gap to the hand and the cannon eases toward it instead of snapping.
        Vector3 vector = Vector3.Lerp(this.prevAim, Camera.main.ScreenToWorldPoint(position), Time.deltaTime * 7f);
        this.cannon.Controller.AimCannonAt(vector);
        this.prevAim = vector;
    }
}
