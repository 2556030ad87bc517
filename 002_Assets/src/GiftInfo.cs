/// <summary>
/// A gift or request between players; GiftType holds a GiftTypes number.
/// </summary>
public class GiftInfo
{
    public long GiftId { get; set; }
    public long From { get; set; }
    public int GiftType { get; set; }
    public int GiftValue { get; set; }
}
