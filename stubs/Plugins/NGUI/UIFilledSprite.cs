// Replaces NGUI's UIFilledSprite: a sprite drawn filled up to a share.
/// <summary>A sprite that keeps its fill amount (0 to 1).</summary>
public class UIFilledSprite : UISprite
{
    public float fillAmount = 1f;
}
