// Replaces NGUI's UIButton: the button look (colours on hover and press).
using UnityEngine;

/// <summary>Marks a button; nothing is drawn, so it keeps no state.</summary>
public class UIButton : MonoBehaviour
{
}
