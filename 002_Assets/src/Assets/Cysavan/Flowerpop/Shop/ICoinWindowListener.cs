namespace Assets.Cysavan.Flowerpop.Shop
{
    /// <summary>
    /// Told when coins were bought from the coin window it opened.
    /// </summary>
    public interface ICoinWindowListener
    {
        void OnCoinsPurchased();
    }
}
