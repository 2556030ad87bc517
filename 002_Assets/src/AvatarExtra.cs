/// <summary>
/// Avatar extras; the shop sells none yet.
/// </summary>
public enum AvatarExtra
{
}
