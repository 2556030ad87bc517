namespace Assets.Cysavan.AdventureFramework.SeasonalEvents
{
    /// <summary>
    /// Something shown only while a seasonal event runs.
    /// </summary>
    public interface ISeasonal
    {
        void Show();
        void Hide();
    }
}
