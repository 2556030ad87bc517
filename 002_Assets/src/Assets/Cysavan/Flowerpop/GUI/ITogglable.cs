namespace Assets.Cysavan.Flowerpop.GUI
{
    /// <summary>
    /// A view that can be turned on and off.
    /// </summary>
    public interface ITogglable
    {
    }
}
