// Replaces NGUI's TweenRotation.
using UnityEngine;

/// <summary>Tweens the local rotation between the euler angles from and to.</summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float value)
    {
        transform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), value);
    }
}
