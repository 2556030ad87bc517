/*
 * Shows a popup for an item the player already owns, with a 3D model of it, and lets the player
 * share it as a gift. Open builds the model and stores the gift id. Share passes that id to the
 * send-gift popup through the navigation history. Close destroys the model and hides the object.
 */
using Assets.Cysavan.AdventureFramework.Slot;
using Assets.Cysavan.Flowerpop.Flowerdust;
using UnityEngine;

public class AlreadyOwnItem : SweetMonoBehaviour
{
    public GameObject winObjectContainer;
    public TextMesh itemName;
    public SendGiftPopup giftPopup;

    private long giftId;

    private GameObject currentWinObject;

    public void Open(string name, IWinnableItem winItem, long currentGiftId)
    {
        // The popup is shown only when the player is both logged in to Facebook and authenticated
        // with the backend.
        if (!FB.IsLoggedIn || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            return;
        }
        gameObject.SetActive(true);
        itemName.text = name;
        giftId = currentGiftId;

        if (currentWinObject != null)
        {
            Destroy(currentWinObject);
        }
        currentWinObject = (GameObject)Instantiate(Resources.Load(winItem.ResourcePath));
        currentWinObject.transform.parent = winObjectContainer.transform;
        // Head models sit 400 units lower on local y than their configured offset.
        currentWinObject.transform.localPosition = winItem.Offset - (winItem is WinnableHead ? new Vector3(0f, 400f, 0f) : Vector3.zero);
        currentWinObject.transform.localRotation = winItem.Rotation;
        // The item's scale is added to the prefab's own scale instead of replacing it.
        currentWinObject.transform.localScale += winItem.Scale;

        // Passing true includes inactive children, so every part of the model takes the
        // container's layer.
        foreach (var tr in currentWinObject.GetComponentsInChildren<Transform>(true))
        {
            tr.gameObject.layer = winObjectContainer.layer;
        }


    }

    public void Share()
    {
        // refresh popup reference
        if (giftPopup == null)
        {
            giftPopup = (SendGiftPopup)FindObjectOfType(typeof(SendGiftPopup));
        }

        giftPopup.SpecificGiftId = giftId;

        var nav = new NavigateSendGiftPopup(giftPopup, GiftPopupType.ShareWin);
        History.Instance.PushHistory(nav);

        Close();
    }

    public void Close()
    {
        if (currentWinObject != null)
        {
            Destroy(currentWinObject);
        }
        gameObject.SetActive(false);
    }
}
