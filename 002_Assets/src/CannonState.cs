/// <summary>
/// How the cannon shoots in the current level.
/// </summary>
public enum CannonState
{
    Normal,
    TwinBall,
    BonusLevel,
}
