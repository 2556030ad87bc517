// Replaces NGUI's UITexture: a widget showing a whole texture.
/// <summary>A widget showing its mainTexture.</summary>
public class UITexture : UIWidget
{
}
