/// <summary>
/// Spin outcome: three symbols, nullable prize fields left null unless that prize is awarded, and
/// dust totals.
/// </summary>
public class RNGResult
{
    public int? Texture;
    public int? Head;
    public int? Body;
    public int? Extra;
    public long? GiftId;
    public int? Boost;
    public int BoostAmount;
    public int[] Symbols;
    public int DustWin;
    public int FlowerDust;
}
