/// <summary>
/// The modes of the friend picker popup.
/// </summary>
public enum GiftPopupType
{
    AskAFriend,
    AnswerRequest,
    InviteAFriend,
    ShareWin,
}
