namespace LevelSerializer
{
    /// <summary>
    /// Marks a component that level files leave out.
    /// </summary>
    public interface IgnoreSerializationOfComponent
    {
    }
}
