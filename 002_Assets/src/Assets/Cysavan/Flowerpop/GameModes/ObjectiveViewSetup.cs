namespace Assets.Cysavan.Flowerpop.GameModes
{
    /// <summary>
    /// The icon and text lines that show a level's goal.
    /// </summary>
    public class ObjectiveViewSetup
    {
        public IconType IconType { get; set; }
        public bool IsTwoLiner { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
    }
}
