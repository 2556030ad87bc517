// Replaces NGUI's UITweener: the base of the tweens.
using UnityEngine;

/// <summary>
/// Moves a factor between 0 and 1 over duration seconds of scaled time, after delay, and hands it, shaped by
/// method and animationCurve, to the subclass. A Once tween switches itself off at its end, then calls
/// onFinished and sends callWhenFinished to eventReceiver.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }

    public enum Style { Once, Loop, PingPong }

    public delegate void OnFinished(UITweener tween);

    public Method method;
    public Style style;
    public AnimationCurve animationCurve;
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public GameObject eventReceiver;
    public string callWhenFinished;
    public OnFinished onFinished;

    float factor;
    float direction = 1f;
    float startTime;
    bool started;

    /// <summary>Gets or adds the tween on go and starts it forward from its beginning, with no end notices.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }
        tween.started = false;
        tween.factor = 0f;
        tween.direction = 1f;
        tween.duration = duration;
        tween.style = Style.Once;
        tween.eventReceiver = null;
        tween.callWhenFinished = null;
        tween.onFinished = null;
        tween.enabled = true;
        return tween;
    }

    protected void Update()
    {
        if (!started)
        {
            started = true;
            startTime = Time.time + delay;
        }
        if (Time.time < startTime)
        {
            return;
        }
        factor += direction * (duration > 0f ? Time.deltaTime / duration : 1f);
        if (style == Style.Loop)
        {
            factor -= Mathf.FloorToInt(factor);
        }
        else if (style == Style.PingPong && (factor > 1f || factor < 0f))
        {
            factor = factor > 1f ? 2f - factor : -factor;
            direction = -direction;
        }
        bool finished = style == Style.Once && (direction > 0f ? factor >= 1f : factor <= 0f);
        factor = Mathf.Clamp01(factor);
        Sample(factor, finished);
        if (finished)
        {
            enabled = false;
            if (onFinished != null)
            {
                onFinished(this);
            }
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            {
                eventReceiver.SendMessage(callWhenFinished);
            }
        }
    }

    /// <summary>Sets the tweened value for the given factor.</summary>
    public void Sample(float factor, bool isFinished)
    {
        float value = factor;
        switch (method)
        {
            case Method.EaseIn:
                value = 1f - Mathf.Cos(factor * Mathf.PI * 0.5f);
                break;
            case Method.EaseOut:
                value = Mathf.Sin(factor * Mathf.PI * 0.5f);
                break;
            case Method.EaseInOut:
                value = 0.5f - 0.5f * Mathf.Cos(factor * Mathf.PI);
                break;
            case Method.BounceIn:
                value = 1f - Bounce(1f - factor);
                break;
            case Method.BounceOut:
                value = Bounce(factor);
                break;
        }
        if (animationCurve != null && animationCurve.length > 0)
        {
            value = animationCurve.Evaluate(value);
        }
        Apply(value);
    }

    /// <summary>Runs the tween forwards (towards to) or backwards (towards from) and switches it on.</summary>
    public void Play(bool forward)
    {
        direction = forward ? 1f : -1f;
        enabled = true;
    }

    /// <summary>Goes back to the beginning of the current direction; the delay applies again.</summary>
    public void Reset()
    {
        started = false;
        factor = direction > 0f ? 0f : 1f;
        Sample(factor, false);
    }

    protected abstract void Apply(float value);

    /// <summary>Rises from 0 to 1, touching 1 twice on the way (bounces shrinking towards the end).</summary>
    static float Bounce(float t)
    {
        return 1f - Mathf.Abs(Mathf.Cos(t * Mathf.PI * 2.5f)) * (1f - t) * (1f - t);
    }
}
