/*
 * Each time the object is enabled with auto set, waits destructInSeconds and then hides or
 * destroys it. Deactivate also stops the listed animations. When it only deactivates, it resets
 * the child tweeners so they replay the next time the object is shown.
 */
using UnityEngine;
using System.Collections;

public class AutoDestruct : SweetMonoBehaviour
{
    public float destructInSeconds;
    public Animation[] animations;

    public bool auto = true;
    public bool onlyDeactivate = true;

    private void OnEnable()
    {
        if (auto)
        {
            StartCoroutine(Run());
        }
    }

    IEnumerator Run()
    {
        yield return new WaitForSeconds(destructInSeconds);

        Deactivate();
    }

    public void Deactivate()
    {
        // While the game is paused during one particular tutorial, the timer restarts instead of
        // finishing, so the object stays visible.
        if (GameStateContainer.currentState == GameState.PAUSED && DialogueBox.currentTutorialType == "Second_time_flower_pop_introduktion")
        {
            StartCoroutine(Run());
            return;
        }

        if (animations.Length > 0)
        {
            foreach (var anim in animations)
            {
                anim.Stop();
            }
        }

        if (onlyDeactivate)
        {
            // The tweeners are gathered before SetActive(false) because GetComponentsInChildren
            // skips inactive objects by default.
            UITweener[] tweeners = gameObject.GetComponentsInChildren<UITweener>();

            gameObject.SetActive(false);

            foreach (UITweener tweener in tweeners)
            {
                tweener.Reset();
                tweener.enabled = true;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ManualDestroy()
    {
        UITweener[] tweeners = gameObject.GetComponentsInChildren<UITweener>();

        foreach (var tweener in tweeners)
        {
            Destroy(tweener);
        }

        Destroy(gameObject);
    }
}
