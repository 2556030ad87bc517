namespace Cysavan.Flowerpop.GUI.HelpMenu
{
    /// <summary>
    /// The way a swipe went.
    /// </summary>
    public enum SwipeDirection
    {
        Left,
        Right,
    }
}
