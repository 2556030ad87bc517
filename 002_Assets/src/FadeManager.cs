/*
 * Runs full-screen fades with two planes found by the tags FadeIn and FadeOut and cached in static
 * fields. Each fade hides the other plane, shows its own, and tweens its alpha with TweenAlpha.
 * The IsFading properties read the plane's material alpha to tell whether a fade is still visible.
 */
using UnityEngine;

public class FadeManager
{
    static GameObject fadeInPlane;
    static GameObject fadeOutPlane;

    public static void FadeIn(float time = 1.3f)
    {
        if (fadeInPlane == null)
        {
            findFadeIn();
        }
        if (fadeInPlane == null)
        {
            return;
        }
        if (fadeOutPlane != null)
        {
            fadeOutPlane.SetActive(false);
        }
        fadeInPlane.SetActive(true);
        var t = TweenAlpha.Begin(fadeInPlane, time, 0f);
        // The material is forced to opaque white so the tween starts from full cover.
        t.renderer.material.color = new Color(1f, 1f, 1f, 1f);
        t.from = 1f;
        t.to = 0f;
        foreach (Transform tr in fadeInPlane.GetComponentsInChildren<Transform>())
        {
            if (tr == fadeInPlane.transform)
            {
                continue;
            }
            // Child objects fade over a third of the time, for example about 0.43 s for the
            // default 1.3 s.
            TweenAlpha tw = TweenAlpha.Begin(tr.gameObject, time / 3f, 0f);
            tw.from = 1f;
            tw.to = 0f;
        }

    }
    public static void FadeOut(float time = 0.7f)
    {
        if (fadeOutPlane == null)
        {
            findFadeOut();
        }
        if (fadeOutPlane == null)
        {
            return;
        }
        if (fadeInPlane != null)
        {
            fadeInPlane.SetActive(false);
        }
        fadeOutPlane.SetActive(true);
        var t = TweenAlpha.Begin(fadeOutPlane, time, 1f);
        t.renderer.material.color = new Color(1f, 1f, 1f, 0f);
        t.from = 0f;
        t.to = 1f;
        foreach (Transform tr in fadeOutPlane.GetComponentsInChildren<Transform>())
        {
            if (tr == fadeOutPlane.transform)
            {
                continue;
            }
            // Begin targets 0, but from and to are then set so the children also go from 0 to 1.
            TweenAlpha tw = TweenAlpha.Begin(tr.gameObject, time / 3f, 0f);
            tw.from = 0f;
            tw.to = 1f;
        }
    }

    static void findFadeIn()
    {
        var go = GameObject.FindGameObjectWithTag("FadeIn");
        if (go == null)
        {
            return;
        }
        // GetComponentInChildren returns the tagged object's own transform, and iterating a
        // Transform visits its direct children, so the last direct child becomes the plane.
        foreach (Transform tr in go.GetComponentInChildren<Transform>())
        {
            fadeInPlane = tr.gameObject;
        }
    }
    static void findFadeOut()
    {
        var go = GameObject.FindGameObjectWithTag("FadeOut");
        if (go == null)
        {
            return;
        }
        foreach (Transform tr in go.GetComponentInChildren<Transform>())
        {
            fadeOutPlane = tr.gameObject;
        }
    }


    public static bool IsFadingIn
    {
        get
        {
            if (fadeInPlane == null)
            {
                findFadeIn();
            }
            if (fadeInPlane == null)
            {
                return false;
            }
            // True while the plane still shows some alpha and is active in the hierarchy.
            return (fadeInPlane.renderer.material.color.a > 0f) && fadeInPlane.activeInHierarchy;
        }

    }
    public static bool IsFadingOut
    {
        get
        {
            if (fadeOutPlane == null)
            {
                findFadeOut();
            }
            if (fadeOutPlane == null)
            {
                return false;
            }
            // True until the plane reaches full alpha; unlike IsFadingIn, it does not check
            // whether the plane is active.
            return (fadeOutPlane.renderer.material.color.a < 1f);
        }

    }
}
