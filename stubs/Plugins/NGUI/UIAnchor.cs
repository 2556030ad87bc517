// Replaces NGUI's UIAnchor: pins an object to a side of the screen.
using UnityEngine;

/// <summary>Keeps its offset relative to the screen (nothing is laid out on screen).</summary>
public class UIAnchor : MonoBehaviour
{
    public Vector2 relativeOffset;
}
