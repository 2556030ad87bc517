// Replaces NGUI's UICheckbox: a toggle.
using UnityEngine;

/// <summary>Keeps its checked state and raises onStateChange when it changes; mStarted turns true on Start.</summary>
public class UICheckbox : MonoBehaviour
{
    public delegate void OnStateChange(bool state);

    public OnStateChange onStateChange;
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
            }
        }
    }

    void Start()
    {
        mStarted = true;
    }
}
