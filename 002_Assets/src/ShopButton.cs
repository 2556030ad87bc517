/*
 * On click, disables its own collider so repeat taps are ignored, stores the current scene index
 * in ShopGUI.previousScene and loads the shop scene.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ShopButton : SweetMonoBehaviour {

    private void OnClick()
    {
        collider.enabled = false;

        ShopGUI.previousScene = Application.loadedLevel;

        Application.LoadLevelAsync("shop");
    }
}
