/// <summary>
/// An item a level's goal collects.
/// </summary>
public interface ICollectible
{
    bool IsCollected { get; }
}
