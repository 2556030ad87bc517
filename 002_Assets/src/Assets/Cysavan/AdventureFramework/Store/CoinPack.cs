namespace Assets.Cysavan.AdventureFramework.Store
{
    /// <summary>
    /// A coin pack the store sells for money.
    /// </summary>
    public class CoinPack
    {
        public string Identifier { get; set; }
        public int CoinAmount { get; set; }
        public double Price { get; set; }
        public string FormattedPrice { get; set; }
    }
}
