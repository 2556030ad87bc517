using UnityEngine;

/// <summary>
/// Lamps that switch the renderer's texture between an on and an off picture.
/// </summary>
public class TextureSwitch : SweetMonoBehaviour
{
    public Texture OnTexture;
    public Texture OffTexture;

    public void TurnOn()
    {
        renderer.material.mainTexture = OnTexture;
    }

    public void TurnOff()
    {
        renderer.material.mainTexture = OffTexture;
    }
}
