// Replaces NGUI's UIButtonMessage: sends a message when its button is clicked.
using UnityEngine;

/// <summary>On click (the OnClick message) sends functionName, with the button's own object, to target, or to its own object when target is unset.</summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (enabled && !string.IsNullOrEmpty(functionName))
        {
            (target != null ? target : gameObject).SendMessage(functionName, gameObject);
        }
    }
}
