/// <summary>
/// A fan peg's state; Combo blows backwards.
/// </summary>
public enum FanState
{
    Off,
    On,
    Combo,
}
