// Replaces NGUI's TweenPosition.
using UnityEngine;

/// <summary>Tweens the local position from from to to.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    /// <summary>Starts tweening go's local position from its current value to pos.</summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tween = UITweener.Begin<TweenPosition>(go, duration);
        tween.from = go.transform.localPosition;
        tween.to = pos;
        return tween;
    }

    protected override void Apply(float value)
    {
        transform.localPosition = from + (to - from) * value;
    }
}
