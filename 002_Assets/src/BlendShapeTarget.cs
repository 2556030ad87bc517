using System;

/// <summary>
/// One blend shape of a BlendShapeControl: its weight, 0 for the base shape and 1 for the full
/// target.
/// </summary>
[Serializable]
public class BlendShapeTarget
{
    public float weight;
}
