/// <summary>
/// Kinds of gift and request; the number is the GiftType the server stores.
/// </summary>
public enum GiftTypes
{
    FlowerDust = 1,
    Lives,
    ExtraMoves,
    Body,
    Head,
}
