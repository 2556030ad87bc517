// Replaces NGUI's UIScrollBar.
using UnityEngine;

/// <summary>Keeps its scroll value (0 to 1).</summary>
public class UIScrollBar : MonoBehaviour
{
    public float scrollValue;
}
