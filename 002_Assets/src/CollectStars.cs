/*
 * Animates stars flying from a world position to a star counter. Collect starts one flight per
 * star, 0.2 s apart. Each flight follows a quadratic Bézier arc up to this object, waits, then
 * rides the attached Spline down to StarCounter, where it plays particles and adds one star. Only
 * the flight flagged as last may set the game back to RUNNING and open the world popup.
 */
using System;
using System.Collections;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.GUI;
using UnityEngine;

public class CollectStars : SweetMonoBehaviour 
{
    public float SpeedToStartNode;
    public float StartNodeWaitTime;
    public float SpeedToStarCounter;
    public StarCounter StarCounter;

    public void Collect(Vector3 pos, int count)
    {
        StartCoroutine(CollectCoroutinte(pos, count));
    }

    private IEnumerator CollectCoroutinte(Vector3 pos, int count)
    {
        var i = 0;

        while (i < count)
        {
            // Each flight adds a count of 1. The check i + 1 == count flags only the final flight;
            // for example, count 3 flags the third, and count 0 starts no flights.
            StartCoroutine(FlyCoroutine(pos, 1, i + 1 == count));
            yield return new WaitForSeconds(0.2f);

            AudioManager.Instance.PlaySound("Star Flying Up");

            i++;
        }
    }

    private IEnumerator FlyCoroutine(Vector3 pos, int count, bool isLastStar)
    {
        GameObject flyingStar = (GameObject)Instantiate(GameLibrary.GetObject("FlyingStar"), pos, Quaternion.identity);
        var t = 0.0f;

        // fly up 
        var start = flyingStar.transform.position;
        // The control point lies halfway between start and this object. It is pushed 10 units
        // along the cross product of the direction and the camera's forward, and 5 units toward
        // the camera.
        var arcPoint = GetCurveControlPoint(start, this.transform.position);

        // t grows by frame time, so the climb takes about one second.
        while (t < 1)
        {
            t += Time.deltaTime;

            // With d = 1, EaseInOut maps t = 0.25 to 0.03125 and t = 0.5 to 0.5, which makes the
            // motion slow at both ends.
            var tc = EaseInOut(t, 0, 1, 1);

            yield return null;

            // This is the quadratic Bézier (1-tc)²·start + 2tc(1-tc)·arcPoint + tc²·end. The end
            // is this object's current position, reached at tc = 1.
            var positionCurve = Mathf.Pow(1 - tc, 2) * start + 2 * tc * (1 - tc) * arcPoint + Mathf.Pow(tc, 2) * this.transform.position;
            flyingStar.transform.position = positionCurve;
        }

        yield return new WaitForSeconds(StartNodeWaitTime);

        AudioManager.Instance.PlaySound("Star Flying Down");

        // lets fly to star counter
        var spline = this.GetComponent<Spline>();

        t = 0;

        // Here SpeedToStarCounter acts as a duration in seconds. EaseIn cubes t/d, so at half the
        // time the star is at spline parameter 0.125.
        while (t < SpeedToStarCounter)
        {
            t += Time.deltaTime;

            var tc = EaseIn(t, 0, 1, SpeedToStarCounter);

            yield return null;

            flyingStar.transform.position = spline.GetPositionOnSpline(tc);
        }

        Destroy(flyingStar);

        // Every particle system under StarCounter plays on each arrival, not only on the last.
        foreach (ParticleSystem p in StarCounter.GetComponentsInChildren<ParticleSystem>())
        {
            p.Play();
        }

        StarCounter.AddStars(count);

        AudioManager.Instance.PlaySound("Star Hit Counter");

        var bubbleText = TutorialManager.Instance.bubbleText.text.text;

        // The game resumes only when no tutorial bubble text is showing, no bonus level is being
        // unlocked, and this is the final star.
        if (string.IsNullOrEmpty(bubbleText) 
            && !AllStarsCollected.IsUnlockingBonusLevel
            && isLastStar)
        {
            GameStateContainer.currentState = GameState.RUNNING;

            // The world popup opens only when a world's last level was just finished and the
            // current world differs from WorldAction.CurrentWorld. The flag is cleared so the
            // popup opens once.
            if (WorldAction.DidJustFinishLastLevelOnAWorld && WorldAction.CurrentWorld != WorldContainer.GetCurrentWorld())
            {
                FindObjectOfType<MainMenu>().worldPopup.Open(WorldContainer.GetCurrentWorld());
                WorldAction.DidJustFinishLastLevelOnAWorld = false;
            }
        }

        // Earlier flights set this to true, and the final flight sets it to false.
        WorldAction.IsCollectingStars = !isLastStar;
    }


    /// <summary>
    /// Quartic ease-in-out. b is the start value, c the change, and d the duration.
    /// </summary>
    private float EaseInOut(float t, float b, float c, float d)
    {
        t /= d / 2;
        if (t < 1) return c / 2 * t * t * t * t + b;
        t -= 2;
        return -c / 2 * ((t) * t * t * t - 2) + b;
    }

    /// <summary>
    /// Cubic ease-in using the same b, c and d parameters.
    /// </summary>
    private float EaseIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t + b;
    }

    private Vector3 GetCurveControlPoint(Vector3 start, Vector3 end)
    {
        Vector3 dir = (end - start);
        Vector3 cross = Vector3.Cross(Vector3.Normalize(dir), Camera.main.transform.forward);
        return start + (dir / 2.0f) + (cross * 10.0f) - Camera.main.transform.forward * 5.0f;
    }
}
