/*
 * Shows incoming gifts one at a time. The container tweens in with the sender's picture, name and
 * gift icon; AcceptGift tweens it out and checks for the next pending gift two seconds later.
 * Pending gifts are requested on wake-up and again after every 300 seconds of Update time. A check
 * runs 1.5 s after wake-up, and again whenever GiftManager raises NewGifts while the component is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class GiftPopup : SweetMonoBehaviour
{
    public GameObject container;
    public FriendImage friend;
    public TextMesh friendName;
    public UISprite giftIcon;
    long giftId;
    bool localGift;
    Texture2D squirrlyIcon;
    float timer;
    bool giftAccepted;

    public void Awake()
    {
        squirrlyIcon = Resources.Load("SquirrlyFriendImage") as Texture2D;
        Refresh();
        Invoke("CheckAvailableGifts", 1.5f);
    }

    public void Update()
    {
        timer += Time.deltaTime;
        if (timer < 300)
            return;
        Refresh();
    }
    public void OnEnable()
    {
        GiftManager.NewGifts += GiftManagerOnNewGifts;
    }

    public void OnDisable()
    {
        GiftManager.NewGifts -= GiftManagerOnNewGifts;
    }

    private void GiftManagerOnNewGifts(IEnumerable<GiftInfo> newGifts)
    {
        CheckAvailableGifts();
    }

    private void Refresh()
    {
        timer = 0;
        GiftManager.GetPendingGifts();
    }

    private void CheckAvailableGifts()
    {
        giftAccepted = false;
        // Only the first pending gift is opened; the next one is checked after this one is
        // accepted.
        foreach (GiftInfo gift in GiftManager.PendingGifts.Values)
        {
            OpenPopup(gift);
            return;
        }
    }

    public void OpenPopup(GiftInfo gift)
    {
        // From == -1 has no sending friend. It is shown with the local squirrly image and handled
        // by its own id.
        localGift = gift.From == -1;
        if (gift.From == -1)
        {
            ShowGift(gift.GiftId, string.Empty, "squirrly", (GiftTypes)gift.GiftType);
            return;
        }

        UserDetails friend = AdventureFrameworkGrandWizard.Instance.GetFriendByUserId(gift.From);

        // A gift from a user who is not among the friends is accepted without being shown, and the
        // next pending gift is checked right away.
        if (friend == null)
        {
            GiftManager.AcceptGift(gift.GiftId);
            CheckAvailableGifts();
            return;
        }
        else
        {
            ShowGift(gift.GiftId, friend.FacebookId, friend.Name, (GiftTypes)gift.GiftType);
        }
    }

    private void ShowGift(long id, string facebookId, string name, GiftTypes gt)
    {
        var t = TweenPosition.Begin(container, 2f, new Vector3(0, -100f, 0));
        t.method = UITweener.Method.BounceIn;

        giftId = id;

        // An empty Facebook id, as local gifts pass, uses the squirrly texture loaded in Awake.
        if (string.IsNullOrEmpty(facebookId))
        {
            friend.SetTexture(squirrlyIcon);
        }
        else
        {
            friend.SetImage(facebookId, false, null);
        }
        friendName.text = name;
        giftIcon.spriteName = GiftManager.GetGiftIcon(gt);
    }

    public void AcceptGift()
    {
        // Stops the same gift from being accepted twice; CheckAvailableGifts clears the flag
        // before the next gift opens.
        if (giftAccepted)
            return;
        giftAccepted = true;
        var t = TweenPosition.Begin(container, 0.5f, new Vector3(0, 400f, 0));
        t.method = UITweener.Method.EaseIn;
        // Local gifts never go through GiftManager.AcceptGift. The life is added here and the entry
        // removed from PendingGifts directly.
        if (localGift)
        {
            LifeManager.AddLife(1, true);
            GiftManager.PendingGifts.Remove(giftId);
        }
        else
        {
            GiftManager.AcceptGift(giftId);
        }
        Invoke("CheckAvailableGifts", 2f);
    }
}
