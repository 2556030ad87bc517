// Replaces NGUI's TweenScale.
using UnityEngine;

/// <summary>Tweens the local scale from from to to.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    /// <summary>Starts tweening go's local scale from its current value to scale.</summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = UITweener.Begin<TweenScale>(go, duration);
        tween.from = go.transform.localScale;
        tween.to = scale;
        return tween;
    }

    protected override void Apply(float value)
    {
        transform.localScale = from + (to - from) * value;
    }
}
