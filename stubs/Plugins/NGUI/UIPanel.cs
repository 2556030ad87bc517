// Replaces NGUI's UIPanel: the container that draws and clips its widgets.
using UnityEngine;

/// <summary>Keeps its clipping rectangle (centre x, y, width, height).</summary>
public class UIPanel : MonoBehaviour
{
    public Vector4 clipRange;
}
