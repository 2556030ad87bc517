// Replaces NGUI's UICamera: the camera that sends UI events.
using UnityEngine;

/// <summary>The UI event camera; hoveredObject is the UI object under the pointer (none unless the host sets one).</summary>
public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
}
