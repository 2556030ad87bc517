namespace Assets.Cysavan.Flowerpop.GameModes
{
    /// <summary>
    /// What runs after a level's goal is reached.
    /// </summary>
    public enum EndBonus
    {
        Nothing,
        NutMania,
        StarMania,
    }
}
