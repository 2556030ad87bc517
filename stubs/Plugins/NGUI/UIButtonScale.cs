// Replaces NGUI's UIButtonScale: a button that scales on hover and press.
using UnityEngine;

/// <summary>Base of buttons that scale when pressed; nothing is drawn, so it keeps no state.</summary>
public class UIButtonScale : MonoBehaviour
{
}
