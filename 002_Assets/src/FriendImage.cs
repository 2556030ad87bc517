/*
 * Shows a friend's Facebook profile picture once AdventureFrameworkGrandWizard can supply it.
 * SetImage resets the FacebookProfileImage request and tries a load at once. If that fails, Update
 * retries every frame until the image is loaded.
 */
using Assets.Cysavan.AdventureFramework.Social;
using UnityEngine;

public class FriendImage : SweetMonoBehaviour {
    
    public GameObject Parent;

    private string facebookId;

    private bool hasTexture;

    private FacebookProfileImage image = new FacebookProfileImage();

    void Awake()
    {
        // Both renderers stay hidden until SetTexture runs, so no empty picture is shown.
        if (Parent && Parent.renderer)
        {
            Parent.renderer.enabled = renderer.enabled = false;
        }
    }

    public void SetImage(string facebookId, bool isInvitableFriend = false, string pictureUrl = null)
    {
        hasTexture = false;
        this.facebookId = facebookId;
        image.FacebookId = facebookId;
        image.Texture = null;
        image.IsInvitableFriend = isInvitableFriend;
        image.PictureUrl = pictureUrl;

        if (AdventureFrameworkGrandWizard.Instance.TryLoadFriendImage(image))
        {
            SetTexture(image.Texture);
        }
    }

    public void SetTexture(Texture2D tex)
    {
        if (Parent && Parent.renderer)
        {
            Parent.renderer.enabled = renderer.enabled = true;
        }
        // A UITexture, when present, takes the texture; otherwise it goes to the renderer's
        // material.
        var ui = GetComponent<UITexture>();
        if (ui != null){
            ui.mainTexture = tex;
        }
        else{
            renderer.material.mainTexture = tex;
        }
        hasTexture = true;
    }

    void Update ()
    {
        // Polling stops once no id is set or the image has loaded.
        if (string.IsNullOrEmpty(image.FacebookId)) return;
        if (image.IsLoaded) return;

        if (AdventureFrameworkGrandWizard.Instance.TryLoadFriendImage(image))
        {
            SetTexture(image.Texture);
        }
    }
}
