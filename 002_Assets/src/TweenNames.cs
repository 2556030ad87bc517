/// <summary>
/// Tween groups, matched against UITweener.tweenGroup.
/// </summary>
public enum TweenNames
{
    MachineManualExtract = 1,
    MachineManualRetract,
}
