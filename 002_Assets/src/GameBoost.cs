/// <summary>
/// Boost kinds; the number is the BoostId the server and the offline queue store, and the name is the one the boost settings use.
/// </summary>
public enum GameBoost
{
    NONE,
    EXTRA_MOVES,
    LARGE_BUCKET,
    EXTENDED_GUIDE,
    TWO_BALLS,
    TWO_NUTS,
    STARTWITH_PEG_EXPLODING,
    STARTWITH_PEG_SPAWNBALL,
    STARTWITH_PEG_RUBBER,
    STARTWITH_PEG_HIVE,
    PERMANENT_EXTRA_MOVE,
    PERMANENT_EXTRA_COMBOPEG,
    INGAME_DYNAMITE,
    INGAME_CHAIN,
    INGAME_GIANT,
    POKE,
}
