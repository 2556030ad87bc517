using UnityEngine;

/// <summary>
/// Something a teleport can move.
/// </summary>
public interface ITeleportabel
{
    void Teleport(Vector3 newPosition);
}
