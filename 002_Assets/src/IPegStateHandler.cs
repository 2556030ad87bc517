/// <summary>
/// Shows a peg's damage for its health.
/// </summary>
public interface IPegStateHandler
{
    void UpdateState(int health);
}
