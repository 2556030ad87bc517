// Replaces the Facebook SDK's FBResult: the answer of a Facebook call.
using UnityEngine;

/// <summary>The answer of a Facebook call: its text, or an error.</summary>
public class FBResult
{
    public string Text { get; set; }
    public string Error { get; set; }
    public Texture2D Texture { get; set; }
}
