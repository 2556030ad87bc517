/*
 * Holds the data for one row of the send-gift list: the friend, an optional gift and a Selected
 * flag that starts true. Send and AskFriend act only on selected entries and then clear the flag,
 * so a second call does nothing. Both read Gift, which the InvitableFriend constructor leaves
 * null.
 */
using Assets.Cysavan.AdventureFramework.Social;

public class GiftBoxInfo
{
    public long UserId;
    public string FacebookId;
    public string FriendName;
    public GiftInfo Gift;
    public long giftID;
    public bool IsInvitableFriend;
    public string PictureUrl;
    public bool Selected = true;

    public GiftBoxInfo(string friendName, string facebookID, GiftInfo gift = null, long userID = 0)
    {
        if (gift != null)
            Gift = gift;
        FriendName = friendName;
        FacebookId = facebookID;
        UserId = userID;
    }

    public GiftBoxInfo(InvitableFriend friend) : this(friend.Name, friend.Id, null)
    {
        IsInvitableFriend = true;
        PictureUrl = friend.PictureUrl;
    }

    public void Toggle()
    {
        Selected = !Selected;
    }

    public void Send()
    {
        if (!Selected)
            return;
        GiftManager.SendGift(UserId, (GiftTypes)Gift.GiftType, Gift.GiftValue);
        // Removes the answered request whose id was stored by SetID.
        if (IngameRequestManager.PendingRequests.ContainsKey(giftID))
            IngameRequestManager.PendingRequests.Remove(giftID);
        Selected = false;
    }

    public void AskFriend()
    {
        if (!Selected)
            return;
        IngameRequestManager.SendRequest(UserId, (GiftTypes)Gift.GiftType, Gift.GiftValue);
        Selected = false;
    }

    public void SetID(long id)
    {
        giftID = id;
    }
}
