/*
 * Tooltip popup that shows a title and text, sizes its frame and border to the text, and animates
 * in and out. Open fills the text, restarts the object and starts Init. Init measures the text,
 * scales the frame and border, then plays the show tweens. isTweening blocks closing until
 * ShowTweenComplete runs. Update closes on Fire1 or on the static CancelPopup flag, plays the
 * tweens backwards, and Deactivate hides the object afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Cysavan.AdventureFramework.TooltipPopup;

public class TooltipPopupView : SweetMonoBehaviour
{
    public GameObject Frame;
    public GameObject FrameBorder;
    public TextMesh Text;
    public TextMesh Title;
    public GameObject Panel;
    public Color FrameColor;
    public Color BorderColor;
    /// <summary>
    /// True from Open until ShowTweenComplete, and from a close until Deactivate.
    /// </summary>
    private bool isTweening;

    public void Open(string title, string text)
    {
        this.isTweening = true;
        // Deactivating stops any coroutine still running, such as an earlier Init, before a new
        // one starts.
        this.gameObject.SetActive(false);
        this.Text.text = text;
        this.Title.text = title;
        this.Frame.GetComponent<UISprite>().color = this.FrameColor;
        this.FrameBorder.GetComponent<UISprite>().color = this.BorderColor;
        this.gameObject.SetActive(true);

        this.StartCoroutine(this.Init());
        
    }

    public void Update()
    {
        if (Input.GetButtonDown("Fire1") || Assets.Cysavan.AdventureFramework.TooltipPopup.TooltipPopup.CancelPopup)
        {
            // CancelPopup is not reset here, so a cancel that arrives mid-animation is retried
            // every frame until the animation ends.
            if (isTweening)
            {
                return;
            }

            //prevent popping the popup if it is a result of a history pop
            if (!Assets.Cysavan.AdventureFramework.TooltipPopup.TooltipPopup.CancelPopup)
            {
                History.Instance.PopWithoutNavigate();
            }

            isTweening = true;
            float highestPlayTime = 0f;
            // Every tween gets the same 0.2 s duration, so highestPlayTime ends at 0.2 and
            // Deactivate runs after 0.2 s.
            foreach (UITweener tween in this.GetComponentsInChildren<UITweener>())
            {
                tween.method = UITweener.Method.EaseIn;
                tween.duration = 0.2f;
                if (tween.duration > highestPlayTime)
                {
                    highestPlayTime = tween.duration;
                }
                tween.Play(false);
            }
            Invoke("Deactivate", highestPlayTime);
            // Cleared so the next frame does not start another close.
            Assets.Cysavan.AdventureFramework.TooltipPopup.TooltipPopup.CancelPopup = false;

        }
    }

    public void Deactivate()
    {
        isTweening = false;
        this.gameObject.SetActive(false);
    }

    public void ShowTweenComplete()
    {
        isTweening = false;
    }

    private IEnumerator Init()
    {
        // The camera is off while the panel is at full scale and being resized, so those
        // in-between states are not drawn.
        Camera camera = this.gameObject.GetComponentInChildren<Camera>();
        camera.enabled = false;
        this.Panel.transform.localScale = Vector3.one;
        // Waits one frame before reading the text bounds.
        yield return null;
        var textBounds = Text.renderer.bounds;
        const float padding = .1f;
        var frameBounds = Frame.GetComponent<BoxCollider>().collider.bounds;
        // Example: text width 2.0 plus padding 0.1 over a frame width of 1.05 gives an x ratio of
        // 2.0, so the frame's x scale doubles.
        var ratio = new Vector3(((textBounds.size.x + padding) / frameBounds.size.x), ((textBounds.size.y + padding) / frameBounds.size.y), 1f);
        // Skips scaling when the frame has almost no size, since the ratio would be huge or
        // infinite.
        if (frameBounds.size.magnitude > .01) {
            Frame.transform.localScale = Vector3.Scale(Frame.transform.localScale, ratio);
        }
        var borderBounds = FrameBorder.GetComponent<BoxCollider>().collider.bounds;
        // The extra 0.06 makes the border come out larger than the frame.
        ratio = new Vector3(((textBounds.size.x + padding + 0.06f) / borderBounds.size.x), ((textBounds.size.y + padding + 0.06f) / borderBounds.size.y), 1f);
        if (borderBounds.size.magnitude > .01)
        {
            FrameBorder.transform.localScale = Vector3.Scale(FrameBorder.transform.localScale, ratio);
        }
        yield return null;
        // The panel is hidden at zero scale before the show tweens play forward with BounceIn over
        // 0.5 s.
        this.Panel.transform.localScale = Vector3.zero;
        camera.enabled = true;
        float highestPlayTime = 0f;
        foreach (UITweener tween in this.GetComponentsInChildren<UITweener>())
        {
            tween.method = UITweener.Method.BounceIn;
            tween.duration = .5f;
            if (tween.duration > highestPlayTime)
            {
                highestPlayTime = tween.duration;
            }
            tween.Play(true);
        }
        Invoke("ShowTweenComplete", highestPlayTime);
    }
}
