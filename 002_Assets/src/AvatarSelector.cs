/*
 * Button handlers that step one avatar index forward on the linked Avatar and save the result.
 * Indices past the end wrap to 0 inside SetAvatar.
 */
using UnityEngine;

public class AvatarSelector : SweetMonoBehaviour {
    
    public Avatar avatarSystem;

    public void NextHead() {
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, avatarSystem.SelectedHead + 1, avatarSystem.SelectedBody, avatarSystem.SelectedExtra);
    }

    /// <summary>
    /// This advances the texture index, not the body index.
    /// </summary>
    public void NextBody() {
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture + 1, avatarSystem.SelectedHead, avatarSystem.SelectedBody, avatarSystem.SelectedExtra);
    }

    /// <summary>
    /// This advances the body index that selects the outfit resource.
    /// </summary>
    public void NextDress() {
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, avatarSystem.SelectedHead, avatarSystem.SelectedBody + 1, avatarSystem.SelectedExtra);
    }

    public void NextExtra() {
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, avatarSystem.SelectedHead, avatarSystem.SelectedBody, avatarSystem.SelectedExtra + 1);
    }

    public void SaveAvatar() {
        avatarSystem.SaveAvatarSettings();
    }
}
