/*
 * Runs a one-time seasonal popup that gives the player the Santa avatar head. Show hides the popup
 * at once if the stored CurrentLevel is 0 or the head is already owned. Otherwise it pauses the
 * chest glow, disables any DawnOwl and sets IsOpen. The button calls OpenChest twice: the first
 * press plays the chest effects and swaps in the reward text. The second press unlocks and syncs
 * the head, plays the closing tween, turns DawnOwl back on and deactivates the popup.
 */
using UnityEngine;
using System.Collections;
using Assets.Cysavan.AdventureFramework.SeasonalEvents;

public class ChristmasPopup : SweetMonoBehaviour, ISeasonal
{
    public TweenScale AvatarTween;
    public ParticleSystem ChestGlow;
    public Animation ChestAnimation;
    public GameObject[] FrameTextArray;
    public GameObject[] ButtonTextArray;
    public GameObject BackgroundFade;
    public GameObject Button;

    private TweenScale CloseTween;
    /// <summary>
    /// Tracks which press of the chest button comes next; IsOpen separately tracks whether the
    /// popup is showing.
    /// </summary>
    private bool open;
    public bool IsOpen { get; private set; }
    private int head;

    /// <summary>
    /// Plays the animation + particles and sets the real text.
    /// </summary>
    public void OpenChest()
    {
        // The button is disabled on every press; after the first press only
        // SetTextFramesAndCollider turns it back on, so a tap cannot claim the outfit during the
        // opening animation.
        Button.collider.enabled = false; ;
        if (!open)
        {
            ChestAnimation.Play();
            ChestGlow.Play();
            AvatarTween.enabled = true;
            StartCoroutine(SetTextFramesAndCollider());
            open = true;
        }
        else 
        {
            ClaimOutfit();
            StartCoroutine(ClosePopup());
        }
    }

    /// <summary>
    /// Claims the outfit and syncs them with the server.
    /// </summary>
    private void ClaimOutfit()
    {
        // Unlocks only the head; the body and third arguments are null. The server sync runs only
        // when online and authenticated.
        AvatarService.UnlockAvatar(head, null, null);
        if (Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            LateUploadManager.syncHead(head);

        }
    }

    private IEnumerator SetTextFramesAndCollider() 
    {
        // The text swap waits for the avatar tween's start delay, and the button stays disabled
        // for one more second after that.
        yield return new WaitForSeconds(AvatarTween.delay);

        //Sets the correct text for the popup.
        FrameTextArray[0].SetActive(false);
        FrameTextArray[1].SetActive(true);
        FrameTextArray[2].SetActive(true);

        ButtonTextArray[0].SetActive(false);
        ButtonTextArray[1].SetActive(true);
        yield return new WaitForSeconds(1);

        Button.collider.enabled = true;
    }

    /// <summary>
    /// Shows the closing animation of the popup.
    /// </summary>
    /// <returns>Because of time</returns>
    private IEnumerator ClosePopup()
    {
        BackgroundFade.SetActive(false);
        TweenScale tween = this.GetComponentInChildren<TweenScale>();
        tween.enabled = true;
        yield return new WaitForSeconds(tween.duration);
        IsOpen = false;

        DawnOwl owl = FindObjectOfType<DawnOwl>();
        if(owl)
            owl.enabled = true;

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enables the popup for the player to see.
    /// </summary>
    public void Show()
    {
        head = (int)AvatarHead.SANTA;
        // A stored CurrentLevel of 0, which is also the default when none is stored, counts as not
        // eligible, as does already owning the Santa head.
        if (UserPrefs.GetInt("CurrentLevel", 0) == 0 || AvatarService.Head.Contains(head))
        {
            Hide();
            return;
        }

        ChestGlow.Pause();
        DawnOwl owl = FindObjectOfType<DawnOwl>();
        if(owl)
            owl.enabled = false; 
        IsOpen = true;
    }

    public void Hide() 
    {
        this.gameObject.SetActive(false);
    }
}
