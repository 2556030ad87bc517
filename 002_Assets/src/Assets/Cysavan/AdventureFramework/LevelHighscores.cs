namespace Assets.Cysavan.AdventureFramework
{
    /// <summary>
    /// Friends' best results on one level, best score first.
    /// </summary>
    public class LevelHighscores
    {
        public int LevelNumber { get; set; }
        public UserLevelScore[] Scores { get; set; }
    }
}
