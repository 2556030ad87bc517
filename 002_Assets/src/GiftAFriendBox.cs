/*
 * Shows one friend row in the send-gift list: a name, a check mark, an optional gift icon and a
 * friend picture that loads shortly after each Open. SendGiftPopup calls Open to bind a
 * GiftBoxInfo, and may call it again on the same box to recycle it. Each frame the box compares
 * its world height with the popup's clip lines, then either shrinks its name near an edge or hands
 * itself back to the popup for reuse.
 */
using Assets.Cysavan.AdventureFramework.Social;
using UnityEngine;

public class GiftAFriendBox : SweetMonoBehaviour
{
    public GiftBoxInfo Info;
    public TextMesh friendName;
    [HideInInspector]
    public bool reusable;
    public FriendImage friendImage;
    public UISprite checkIcon;
    public UISprite giftIcon;
    public Collider button;
    private SendGiftPopup popup;
    [HideInInspector]
    public bool isExclusive;
    private Vector3 baseSize;

    bool imageIsSet = false;
    string imageName;
    public float imageSetTime;

    bool isInvitableFriend = false;
    string pictureUrl = null;


    /// <summary>
    /// Stores the designed name scale and hides the name until LateUpdate finds the box inside the
    /// clip band.
    /// </summary>
    private void Start()
    {
        baseSize = friendName.transform.localScale;
        friendName.transform.localScale = Vector3.zero;
    }

    public void Open(GiftBoxInfo info, SendGiftPopup p)
    {
        popup = p;

        Info = info;

        if (info.Gift != null)
        {
            giftIcon.enabled = true;
            giftIcon.spriteName = GiftManager.GetGiftIcon((GiftTypes)info.Gift.GiftType);
        }
        else
        {
            giftIcon.enabled = false;
        }

        friendName.text = info.FriendName;
        name = info.FriendName + info.FacebookId;

        imageName = info.FacebookId;
        isInvitableFriend = info.IsInvitableFriend;
        pictureUrl = info.PictureUrl;
        friendImage.gameObject.SetActive(false);
        // Each Open pushes the picture load 0.01 s later, so if a box is reopened several times
        // before then, only the last info's image is requested.
        imageSetTime = Time.time + 0.01f;
        imageIsSet = false; 

        // Passing false refreshes the check mark without asking the popup to clear the other
        // selections.
        ToggleCheckBox(false);
    }

    private void Update()
    {
        if (!imageIsSet)
        {
            if (Info.FacebookId == imageName && Time.time > imageSetTime)
            {
                friendImage.SetImage(imageName, isInvitableFriend, pictureUrl);
                friendImage.gameObject.SetActive(true);
                imageIsSet = true;
            }
        }
    }

    private void LateUpdate()
    {
        friendName.transform.localScale = Vector3.zero;
        // A reusable box more than 1.4 units past a clip line is sent to the other end of the
        // list. Otherwise the name shrinks over the first 0.02 units past a line: a box 0.01 above
        // the top line shows its name at half scale.
        if (reusable && transform.position.y > popup.simulatedClippingTop + 1.4f)
        {
            popup.MoveToBottom(this);
        }
        else if (reusable && transform.position.y < popup.simulatedClippingBottom - 1.4f)
        {
            popup.MoveToTop(this);
        }
        else if (transform.position.y > popup.simulatedClippingTop)
            friendName.transform.localScale = Vector3.Lerp(baseSize, Vector3.zero, Mathf.InverseLerp(popup.simulatedClippingTop, popup.simulatedClippingTop + 0.02f, transform.position.y));
        else if (transform.position.y < popup.simulatedClippingBottom)
            friendName.transform.localScale = Vector3.Lerp(baseSize, Vector3.zero, Mathf.InverseLerp(popup.simulatedClippingBottom, popup.simulatedClippingBottom - 0.02f, transform.position.y));
        else
            friendName.transform.localScale = baseSize;
    }

    public void ToggleCheckBox(bool checkExclusive = true)
    {
        NGUITools.SetActive(checkIcon.gameObject, Info.Selected);
        if (isExclusive && checkExclusive)
            popup.SelectOne(Info.UserId);
    }

    public void Toggle()
    {
        Info.Selected = !Info.Selected;
        ToggleCheckBox();
    }
}
