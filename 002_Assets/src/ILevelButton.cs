using UnityEngine;

/// <summary>
/// A level's button on the world map.
/// </summary>
public interface ILevelButton
{
    int LevelIndex { get; set; }
    MapSettings Settings { get; set; }
    Transform WayPoint { get; }
    int Stars { get; }
    bool CountStars { get; }
    void Init(StarCounter starCounter);
}
