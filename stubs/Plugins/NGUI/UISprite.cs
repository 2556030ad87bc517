// Replaces NGUI's UISprite: a widget showing one sprite of an atlas.
/// <summary>A widget that keeps the name of the sprite it shows.</summary>
public class UISprite : UIWidget
{
    public string spriteName;
}
