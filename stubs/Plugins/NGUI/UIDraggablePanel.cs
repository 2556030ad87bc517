// Replaces NGUI's UIDraggablePanel: a panel whose contents are dragged and scrolled.
using UnityEngine;

/// <summary>Keeps its scroll bar and settings; Scroll moves the panel's local position up by the given amount.</summary>
public class UIDraggablePanel : MonoBehaviour
{
    public UIScrollBar verticalScrollBar;
    public bool repositionClipping;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    public void Scroll(float delta)
    {
        transform.localPosition += new Vector3(0f, delta, 0f);
    }
}
