/*
 * Gives a clickable object a press animation: on press it tweens its scale to 90% over 0.1 s,
 * holds it there until the release event, then bounces back over 0.4 s to the scale captured at
 * press time. isPressed ignores further presses until the whole cycle, bounce included, has ended.
 */
using UnityEngine;
using System.Collections;

class AdventureButton : SweetMonoBehaviour
{
    private Vector3 originalScale;
    private bool isPressed = false;
    private bool isTweening = false;
    private bool isReleased = false;

    public void OnMouseDown()
    {
    }

    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            if(isPressed)
            {
                return;
            }
            isPressed = true;
            isReleased = false;
            StartCoroutine(OnPressCoroutine());
        }
        else
        {
            isReleased = true;
        }
    }

    private IEnumerator OnPressCoroutine()
    {
        originalScale = transform.localScale;
        Vector3 scaleTo = transform.localScale;
        scaleTo.Scale(new Vector3(0.9f, 0.9f, 0.9f));
        TweenScale tween = TweenScale.Begin(transform.gameObject, 0.1f, scaleTo);
        tween.method = UITweener.Method.EaseIn;

        yield return new WaitForSeconds(0.1f);

        // A release can arrive during the shrink; isReleased stays true, so this loop then exits
        // at once.
        while (!isReleased)
        {
            yield return null;
        }

        scaleTo = originalScale;
        TweenScale tweenUp = TweenScale.Begin(transform.gameObject, 0.4f, scaleTo);
        tweenUp.method = UITweener.Method.BounceIn;

        yield return new WaitForSeconds(0.4f);
        isPressed = false;
    }
}
