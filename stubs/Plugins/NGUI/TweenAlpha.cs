// Replaces NGUI's TweenAlpha.
using UnityEngine;

/// <summary>Tweens the alpha of the widget on its object from from to to.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    /// <summary>Starts tweening the alpha of go's widget from its current value to alpha.</summary>
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = UITweener.Begin<TweenAlpha>(go, duration);
        UIWidget widget = go.GetComponent<UIWidget>();
        tween.from = widget != null ? widget.alpha : 1f;
        tween.to = alpha;
        return tween;
    }

    protected override void Apply(float value)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = from + (to - from) * value;
        }
    }
}
