/// <summary>
/// A vine peg's look; Snow vines react to snowflakes.
/// </summary>
public enum VineType
{
    Normal,
    Snow,
}
