// Replaces NGUI's UIGrid: lays its children out in a grid.
using UnityEngine;

/// <summary>Lays its active children out one per row, cellHeight apart downwards, in child order.</summary>
public class UIGrid : MonoBehaviour
{
    public float cellHeight;

    public void Reposition()
    {
        int row = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                child.localPosition = new Vector3(0f, -cellHeight * row++, child.localPosition.z);
            }
        }
    }
}
