/*
 * Runs a friend-selection popup in four modes: asking for lives, answering requests, inviting
 * friends and sharing a win. It sends the chosen friends a Facebook app request. Each mode fills
 * giftBoxInfos, and FillBoxesFromBoxInfo then creates at most activeBoxes GiftAFriendBox children,
 * which SendGiftGrid lays out. For longer lists, boxes that scroll past the clip lines call
 * MoveToTop or MoveToBottom; these shift a window of indices over giftBoxInfos and rebind the box.
 * Send collects the selected ids, and sentCallback then applies each mode's follow-up and closes
 * through History.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.AdventureFramework.Social;
using Facebook;
using UnityEngine;

public class SendGiftPopup : SweetMonoBehaviour
{
    [HideInInspector]
    public float simulatedClippingBottom;
    [HideInInspector]
    public float simulatedClippingTop;
    /// <summary>
    /// Indices in giftBoxInfos of the entries shown by the first and last box. They move together,
    /// so the window always spans boxes.Count entries.
    /// </summary>
    private int currentBottom;
    private int currentTop;
    /// <summary>
    /// Kept only for ShareWin, since Open clears it for every other mode; sentCallback uses it to
    /// assign that gift to each chosen friend.
    /// </summary>
    public long?SpecificGiftId;
    public UIDraggablePanel draggableParent;
    public GameObject friendBoxParent;
    public GameObject friendBoxPrefab;
    private GiftPopupType giftPopupType;
    public SendGiftGrid grid;
    public GameObject loadingIcon;
    private float nextMove;
    public GameObject noLives;
    public GameObject scaleObject;
    public TextMesh topic;
    public GameObject ToggleAllCheckbox;
    private readonly List<GiftAFriendBox> boxes = new List<GiftAFriendBox>();
    /// <summary>
    /// Most boxes ever created; longer lists recycle these boxes instead of creating more.
    /// </summary>
    private int activeBoxes = 20;
    private List<GiftBoxInfo> giftBoxInfos = new List<GiftBoxInfo>();

    public bool IsOpen { get; private set; }

    private void Start()
    {
        loadingIcon.SetActive(false);
        // The clip lines are world heights read once from scene objects found by name, and boxes
        // compare their own world height against them.
        simulatedClippingTop = GameObject.Find("simulatedClippingTop").transform.position.y;
        simulatedClippingBottom = GameObject.Find("simulatedClippingBottom").transform.position.y;
    }

    private void LateUpdate()
    {
        // Resets the x of the panel's clip range to 0 every frame.
        Vector4 c = draggableParent.panel.clipRange;
        c.x = 0;
        draggableParent.panel.clipRange = c;
    }

    public void Open(GiftPopupType giftPopupType)
    {
        // Calls made while open are ignored, including calls during the closing tween.
        if (IsOpen)
            return;
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        IsOpen = true;
        ToggleAllCheckbox.SetActive(true);
        if (giftPopupType != GiftPopupType.ShareWin)
            SpecificGiftId = null;
        // Invite mode sets its own type, title and tween inside the coroutine. The other modes
        // grow the popup and build their rows 0.45 s later through Delay.
        if (giftPopupType == GiftPopupType.InviteAFriend)
        {
            StartCoroutine(inviteMenu());
            return;
        }
        SetPopupType(giftPopupType);
        SetTopicText();
        var t = TweenScale.Begin(scaleObject, 0.75f, Vector3.one * 1.5f);
        t.method = UITweener.Method.BounceIn;
        StartCoroutine(Delay());
    }

    void SetPopupType(GiftPopupType giftPopupType)
    {
        this.giftPopupType = giftPopupType;
    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(0.45f);
        CreateFrames();
    }

    public void Close()
    {
        History.Instance.PopHistory(null);
    }

    public void ClosePopup()
    {
        // Stops a pending Delay or inviteMenu so that no rows are built after closing.
        StopAllCoroutines();
        DestroyFrames();
        var t = TweenScale.Begin(scaleObject, 0.15f, Vector3.zero);
        // IsOpen turns false only when the 0.15 s shrink ends.
        t.onFinished = _ => IsOpen = false;
        t.method = UITweener.Method.EaseIn;
    }

    void DestroyFrames()
    {
        foreach (GiftAFriendBox box in boxes)
        {
            Destroy(box.gameObject);
        }
        boxes.Clear();
        giftBoxInfos.Clear();
    }

    void FillAllShareWin()
    {
        // Share-win allows a single choice, so the toggle-all box is hidden and every friend
        // starts unselected, with gift type 4 and value 1.
        ToggleAllCheckbox.SetActive(false);
        foreach (UserDetails user in AdventureFrameworkGrandWizard.Instance.Friends)
        {
            var gift = new GiftInfo
            {
                GiftType = 4,
                GiftValue = 1,
            };
            var gbi = new GiftBoxInfo(user.Name, user.FacebookId, gift, user.UserId);
            gbi.Selected = false;
            giftBoxInfos.Add(gbi);
        }
        FillBoxesFromBoxInfo();
    }

    void FillAllFriends()
    {
        
        // Every friend gets a one-life gift and starts selected, because GiftBoxInfo.Selected
        // defaults to true.
        foreach (UserDetails user in AdventureFrameworkGrandWizard.Instance.Friends)
        {
            var gift = new GiftInfo
            {
                GiftType = (int)GiftTypes.Lives,
                GiftValue = 1,
            };
            giftBoxInfos.Add(new GiftBoxInfo(user.Name, user.FacebookId, gift, user.UserId));
        }
        FillBoxesFromBoxInfo();
    }

    void fillRequests()
    {
        loadingIcon.SetActive(false);
        DestroyFrames();
        foreach (GiftInfo g in IngameRequestManager.PendingRequests.Values)
        {
            UserDetails u = AdventureFrameworkGrandWizard.Instance.GetFriendByUserId(g.From);

            // Requests from users who are not among the friends are skipped; SetID lets Send
            // remove the answered request.
            if (u != null)
            {
                GiftBoxInfo gbi = new GiftBoxInfo(u.Name, u.FacebookId, g, u.UserId);
                gbi.SetID(g.GiftId);
                giftBoxInfos.Add(gbi);
            }
        }
        FillBoxesFromBoxInfo();
    }

    IEnumerator inviteMenu()
    {
        // Stores the prompt time as DateTime.ToBinary text.
        UserPrefs.SetString("LastTimeInvitePrompt", "" + DateTime.Now.ToBinary());

        // When there are known to be no invitable friends, shows the general invite dialog capped
        // at 50 and closes.
        if (FacebookWrapper.FoundNoInvitableFriends)
        {
            FacebookWrapper.InviteFriends(TextResource.GetString("facebook.inviteAFriend.topic"), TextResource.GetString("facebook.inviteAFriend.message"), 50);
            Close();
            yield break;
        }

        FacebookWrapper.NonInstalledFriends.Clear();
        FacebookWrapper.LoadNonInstalledFriends();
        loadingIcon.SetActive(true);

        DestroyFrames();

        SetPopupType(GiftPopupType.InviteAFriend);
        SetTopicText();

        var t = TweenScale.Begin(scaleObject, 0.7f, Vector3.one * 1.5f);
        t.method = UITweener.Method.BounceIn;
        t.eventReceiver = gameObject;

        float time = 0f;
        // Waits for the friend list, a no-friends result or a timeout. Since time grows by
        // deltaTime / 5, it reaches 1 after about 5 seconds.
        while (FacebookWrapper.NonInstalledFriends.Count < 1 && time < 1 && !FacebookWrapper.FoundNoInvitableFriends)
        {
            yield return null;
            time += Time.deltaTime / 5f;
        }
        if (FacebookWrapper.FoundNoInvitableFriends)
        {
            FacebookWrapper.InviteFriends(TextResource.GetString("facebook.inviteAFriend.topic"), TextResource.GetString("facebook.inviteAFriend.message"), 50);
            Close();
            yield break;
        }
        // After a timeout with no friends, the coroutine ends without building rows and the
        // loading icon stays shown.
        if (FacebookWrapper.NonInstalledFriends.Count < 1)
        {
            yield break;
        }

        var sortedFriends = new SortedDictionary<string, GiftBoxInfo>();
        foreach (InvitableFriend friend in FacebookWrapper.NonInstalledFriends)
        {
            var name = friend.Name;
            // Keys must be unique, so repeated names get trailing spaces: two friends named Sam
            // become the keys "Sam" and "Sam ". The values come out ordered by key.
            while (sortedFriends.ContainsKey(name))
            {
                name += " ";
            }
            GiftBoxInfo info = new GiftBoxInfo(friend);
            sortedFriends.Add(name, info);
        }

        giftBoxInfos = new List<GiftBoxInfo>(sortedFriends.Values);
        FillBoxesFromBoxInfo();
        // Waits for the scale tween to finish and disable itself before hiding the loading icon.
        while (t.enabled)
        {
            yield return null;
        }
        loadingIcon.SetActive(false);
    }

    void FillBoxesFromBoxInfo()
    {
        // Boxes become reusable only when there are more entries than boxes: with 30 entries, 20
        // boxes are made and recycled.
        bool reusable = giftBoxInfos.Count > activeBoxes;
        for (int i = 0; i < Mathf.Min(activeBoxes, giftBoxInfos.Count); i++)
        {
            GiftAFriendBox box = NGUITools.AddChild(grid.gameObject, friendBoxPrefab).GetComponent<GiftAFriendBox>();
            box.Open(giftBoxInfos[i], this);
            box.isExclusive = giftPopupType == GiftPopupType.ShareWin;
            if (reusable)
                box.reusable = true;
            // Passing false shows the check mark of a preselected share-win entry without clearing
            // the other entries.
            if (box.isExclusive && box.Info.Selected)
                box.ToggleCheckBox(false);
            boxes.Add(box);
        }
        grid.Add(boxes, giftBoxInfos.Count);
        currentTop = 0;
        currentBottom = boxes.Count - 1;
        // Resets scrolling to the top and shows the scroll bar only for more than 8 entries.
        draggableParent.verticalScrollBar.scrollValue = 0f;
        draggableParent.transform.localPosition = new Vector3(-52f, 0, 0);
        draggableParent.repositionClipping = true;
        draggableParent.verticalScrollBar.gameObject.SetActive(giftBoxInfos.Count > 8);
    }

    public void MoveToTop(GiftAFriendBox box)
    {
        // Stops at the first entry. Otherwise the window shifts up by one: with entries 5 to 24
        // shown, the box leaving the bottom is rebound to entry 4 and placed above the first row,
        // and the window becomes 4 to 23.
        if (currentTop == 0)
            return;
        currentTop--;
        currentBottom--;
        box.Open(giftBoxInfos[currentTop], this);
        grid.MoveToTop(box.gameObject);
    }

    public void MoveToBottom(GiftAFriendBox box)
    {
        // Stops at the last entry. Otherwise the window shifts down by one, and the box leaving
        // the top shows the new last entry below the last row.
        if (currentBottom == giftBoxInfos.Count - 1)
            return;
        currentTop++;
        currentBottom++;
        box.Open(giftBoxInfos[currentBottom], this);
        grid.MoveToBottom(box.gameObject);
    }

    void CreateFrames()
    {
        // Builds rows from scratch for the current mode; invite mode restarts its loading
        // coroutine.
        DestroyFrames();
        switch (giftPopupType)
        {
            case GiftPopupType.AskAFriend:
                FillAllFriends();
                break;
            case GiftPopupType.AnswerRequest:
                fillRequests();
                break;
            case GiftPopupType.InviteAFriend:
                StartCoroutine(inviteMenu());
                break;
            case GiftPopupType.ShareWin:
                FillAllShareWin();
                break;
        }
    }

    public void Send()
    {
        List<string> fbIds = new List<string>();
        // Collects each selected entry's Facebook id once. With none selected, the popup closes
        // without sending a request.
        foreach (GiftBoxInfo b in giftBoxInfos)
        {
            if(b.Selected && !fbIds.Contains(b.FacebookId)) fbIds.Add(b.FacebookId);
        }

        if (fbIds.Count == 0)
        {
            Close();
            return;
        }

        switch (giftPopupType)
        {
            case GiftPopupType.AskAFriend:
                FacebookWrapper.SendAppRequest(fbIds.ToArray(), TextResource.GetString("facebook.askAFriend.message"), sentCallback);
                MetricsManager.SocialAskLife();
                break;

            case GiftPopupType.AnswerRequest:
                FacebookWrapper.SendAppRequest(fbIds.ToArray(), TextResource.GetString("facebook.answerRequest.message"), sentCallback);
                break;
            case GiftPopupType.InviteAFriend:
                // Invites go to at most 50 ids: a run of 50 consecutive ids from a random start.
                if (fbIds.Count > 50)
                {
                    int startIndex = UnityEngine.Random.Range(0, fbIds.Count - 51);
                    fbIds = fbIds.GetRange(startIndex, 50);
                }

                FacebookWrapper.SendAppRequest(fbIds.ToArray(), TextResource.GetString("facebook.inviteAFriend.message"), sentCallback);
                MetricsManager.SocialInviteFriends(fbIds.Count, true);

                break;
            case GiftPopupType.ShareWin:
                FacebookWrapper.SendAppRequest(fbIds.ToArray(), TextResource.GetString("facebook.shareWin.message"), sentCallback);

                break;
        }
    }

    private void sentCallback(FBResult result)
    {
        // A result with an error, or whose text lacks "request", changes nothing and leaves the
        // popup open.
        if (!string.IsNullOrEmpty(result.Error) || !result.Text.Contains("request"))
            return;
        bool sendAsked = false;
        foreach (var g in giftBoxInfos)
        {
            // Send and AskFriend clear Selected, so each entry is handled once; invites need
            // nothing beyond the request itself.
            if (!g.Selected)
                continue;
            switch (giftPopupType)
            {
                case GiftPopupType.AnswerRequest:
                    g.Send();
                    break;
                case GiftPopupType.AskAFriend:
                    g.AskFriend();
                    break;
                case GiftPopupType.InviteAFriend:
                    break;
                case GiftPopupType.ShareWin:
                    if (SpecificGiftId != null)
                        GiftManager.AssignTemplateGift(g.UserId, (long)SpecificGiftId);
                    break;
            }
            sendAsked = true;
        }
        // The achievement progress and GiftManager.GiveGiftFromSquirrly for lives happen once per
        // successful ask, however many friends were chosen.
        if (sendAsked && giftPopupType == GiftPopupType.AskAFriend)
        {
            AchievementManager.AchievementProgress("AGiftLife", 100);
            GiftManager.GiveGiftFromSquirrly(GiftTypes.Lives);
        }
        Close();
    }

    public void ToggleAll(bool on)
    {
        // Share-win is single choice, so toggle-all does nothing there. Only entries that differ
        // from the requested state are flipped, and the visible boxes then redraw their check
        // marks.
        if (giftPopupType == GiftPopupType.ShareWin)
            return;
        foreach (GiftBoxInfo g in giftBoxInfos)
        {
            if (g.Selected != on)
                g.Toggle();
        }
        foreach (GiftAFriendBox f in boxes)
        {
            f.ToggleCheckBox();
        }
    }

    public void SelectOne(long userId)
    {
        foreach (GiftBoxInfo g in giftBoxInfos)
        {
            // Clears every other user's selection; the boxes refresh with false so they do not
            // call back into SelectOne.
            if (g.UserId != userId && g.Selected)
                g.Toggle();
        }
        foreach (GiftAFriendBox f in boxes)
        {
            f.ToggleCheckBox(false);
        }
    }

    private void SetTopicText()
    {
        switch (giftPopupType)
        {
            case GiftPopupType.AnswerRequest:
                topic.text = TextResource.GetString("facebook.answerRequest.topic");
                break;
            case GiftPopupType.AskAFriend:
                topic.text = TextResource.GetString("facebook.askAFriend.topic");
                break;
            case GiftPopupType.InviteAFriend:
                topic.text = TextResource.GetString("facebook.inviteAFriend.topic");
                break;
            case GiftPopupType.ShareWin:
                topic.text = TextResource.GetString("facebook.shareWin.topic");
                break;
        }
    }
}
