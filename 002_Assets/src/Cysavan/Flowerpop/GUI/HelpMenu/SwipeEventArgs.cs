namespace Cysavan.Flowerpop.GUI.HelpMenu
{
    /// <summary>
    /// The direction of a swipe.
    /// </summary>
    public class SwipeEventArgs
    {
        public SwipeDirection Direction { get; set; }
    }
}
