// Replaces NGUI's UICheckbox: a toggle.
using UnityEngine;

/// <summary>Keeps its checked state, flips it on click, and on a change raises onStateChange and sends functionName (with the state) to eventReceiver; mStarted turns true on Start.</summary>
public class UICheckbox : MonoBehaviour
{
    public delegate void OnStateChange(bool state);

    public OnStateChange onStateChange;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";
    public bool instantTween;
    bool mChecked;

    public bool mStarted { get; set; }

    public bool isChecked
    {
        get { return mChecked; }
        set
        {
            if (mChecked != value)
            {
                mChecked = value;
                if (onStateChange != null)
                {
                    onStateChange(value);
                }
                if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                {
                    eventReceiver.SendMessage(functionName, value);
                }
            }
        }
    }

    void Start()
    {
        mStarted = true;
    }

    void OnClick()
    {
        if (enabled)
        {
            isChecked = !isChecked;
        }
    }
}
