/*
 * Activates the child whose name matches the requested background, ignoring case, and deactivates
 * every other child. When nothing matches, a child named Error is shown with a message naming the
 * missing background. CheckIfDawn returns false.
 */
using Assets.Cysavan.Extensions;
using UnityEngine;

public class Background : SweetMonoBehaviour
{
    public bool CheckIfDawn()
    {
        return false;
    }
    public void SetBackgroundForCurrentWorld(string backgroundName)
    {
        // This flag is true while no child has matched; it is cleared on the first name match.
        var backgroundMissing = true;
        foreach (Transform background in transform)
        {
            // Both sides are lowered, so "Forest" matches "forest". If several children share the
            // name, all of them are activated.
            if (background.name.ToLower() == backgroundName.ToLower())
            {
                background.gameObject.SetActive(true);
                backgroundMissing = false;
                continue;
            }

            background.gameObject.SetActive(false);
        }

        if (backgroundMissing)
        {
            // The Error object is itself a child, so the loop above deactivates it before it is
            // shown again here. It needs a GUIText somewhere beneath it.
            var messageContainer = gameObject.FindChildByName("Error");
            messageContainer.SetActive(true);
            messageContainer.GetComponentInChildren<GUIText>().text = string.Format("Background '{0}' does not exist", backgroundName);
        }
    }
}
