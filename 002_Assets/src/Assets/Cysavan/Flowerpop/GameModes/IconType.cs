namespace Assets.Cysavan.Flowerpop.GameModes
{
    /// <summary>
    /// The icon that shows a level's goal.
    /// </summary>
    public enum IconType
    {
        None,
        Score,
        Flower,
        Star,
        ClearAll,
        Acorn,
    }
}
