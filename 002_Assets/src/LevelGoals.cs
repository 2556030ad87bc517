/// <summary>
/// A level's goal, stored by number as "Goal" in the map settings.
/// </summary>
public enum LevelGoals
{
    ClearBluePegs,
    CrushStars,
    ClearAllPegs,
    ReachScore,
    CollectItems,
    CompleteLevel,
    Scorebased,
}
