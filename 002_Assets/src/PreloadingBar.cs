/*
 * Drives a loading bar and a series of randomly chosen status messages from a global loading
 * percentage. Start picks the messages and gives each one an evenly spaced threshold. Each Update
 * clamps the percentage, fills the bar, and shows the next message once its threshold is reached.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class PreloadingBar : SweetMonoBehaviour
{
    public UIFilledSprite LoadingBar;
    public TextMesh MessageText;
    public float Percent;

    readonly string[] messages = {
        "starting fun generator",
        "calibrating bounciness",
        "checking fur softness",
        "waking up squirrly",
        "painting flowers",
        "shuffling dreams",
        "stretching legs",
        "whistling cheerfully",
        "finding keys",
        "admiring the view",
        "pursuing leads",
        "polishing acorns",
        "rinsing and repeating",
        "hanging up vines",
        "tuning forks",
        "splitting hairs",
        "tailoring suits",
        "hiding secrets",
        "fluffing the clouds",
        "raising stakes"
    };
    /// <summary>
    /// A value above the 20 available messages just yields all 20, because Take stops at the end of
    /// the list.
    /// </summary>
    public int NumberOfMessages = 7;

    int lastText = 0;

    Queue<string> messageQueue;
    Queue<float> timingsQueue;

    public void Start()
    {
        LoadingBar.fillAmount = 0;
        messageQueue = TakeRandomMessages(NumberOfMessages);
        timingsQueue = SpaceMessageTimingsEvenly(messageQueue.Count);
    }

    Queue<string> TakeRandomMessages(int count)
    {
        // Ordering by fresh Guids shuffles the list, so each run shows a different subset in a
        // different order.
        return new Queue<string>(
            messages
                .OrderBy(_ => Guid.NewGuid())
                .Take(count)
        );
    }

    Queue<float> SpaceMessageTimingsEvenly(int splits)
    {
        // Thresholds are n/splits, so 7 messages give 0, 1/7, 2/7 and so on up to 6/7. The first
        // message shows on the first frame and the last at about 86%.
        return new Queue<float>(
            Enumerable
                .Range(0, splits)
                .Select(n => (float)n / splits)
        );
    }

    public void Update()
    {
        // Only the upper end is clamped, so 150 becomes 1.0 while lower values are simply divided
        // by 100.
        Percent = Mathf.Min(AdventureFrameworkGrandWizard.Instance.loadingPercent, 100f) / 100f;
        LoadingBar.fillAmount = Percent;
        SetText();
    }

    private void SetText()
    {
        if ( ! timingsQueue.Any()) {
            return;
        }
        if (Percent < timingsQueue.Peek()) {
            return;
        }
        // At most one message advances per frame. Both queues have the same length, so the message
        // Dequeue below cannot run out first.
        timingsQueue.Dequeue();

        MessageText.text = messageQueue.Dequeue();
    }
}
