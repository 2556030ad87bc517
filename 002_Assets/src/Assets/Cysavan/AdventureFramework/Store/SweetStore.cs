namespace Assets.Cysavan.AdventureFramework.Store
{
    /// <summary>
    /// A StoreFront that buys coins directly through the web api.
    /// </summary>
    public class SweetStore : StoreFront 
	{
		protected override string Network 
		{
			get {
				return "Sweet";
			}
		}
		
		protected override void MakePlatformPurchase(CoinPack coinPack) 
		{
			PurchaseCoins(coinPack.Identifier, string.Empty, string.Empty);
        }
    }
}
