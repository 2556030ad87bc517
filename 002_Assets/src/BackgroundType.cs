/// <summary>
/// A level's background theme, stored by number as "Background" in the map settings; Standard is the default.
/// </summary>
public enum BackgroundType
{
    Standard,
    AUTO,
    UNKNOWN,
    WINDMILL_FOREST,
    EPIC_FOREST,
    CASTLE_HILL,
    ROCKY_MOUNTAIN,
    CREEPY_TOWN,
    BONUS_LEVEL,
}
