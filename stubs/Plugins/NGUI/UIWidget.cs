// Replaces NGUI's UIWidget: the base of the drawn UI elements.
using UnityEngine;

/// <summary>Base of the UI widgets; keeps the colour, alpha and texture the scripts set (nothing is drawn).</summary>
public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public Texture mainTexture;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}
