using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.Slot
{
    /// <summary>
    /// A dream machine prize: the model to show and how to place it.
    /// </summary>
    public interface IWinnableItem
    {
        string ResourcePath { get; }
        Vector3 Offset { get; }
        Vector3 Scale { get; }
        bool Rotate { get; }
        Quaternion Rotation { get; }
    }
}
