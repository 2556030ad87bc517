/*
 * Lays boxes out in two columns and keeps two slot pointers for recycling. Highest is the slot
 * just before the first box in reading order, and lowest is the slot just after the last box.
 * MoveToTop and MoveToBottom put a box on one of those slots and shift both pointers by one slot,
 * so the run of laid-out boxes stays contiguous while its boxes are reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendGiftGrid : SweetMonoBehaviour
{
    public float cellHeight;
    public float cellWidth;
    private Vector3 highest;
    private Vector3 lowest;
    public GameObject top;
    public GameObject bottom;

    public void Add(List<GiftAFriendBox> boxes, int totalAmount)
    {
        // Example with cellWidth 200, cellHeight 100 and three boxes: the boxes land at (-100,0),
        // (100,0) and (-100,-100), lowest ends at (100,-100), and highest is (100,100).
        lowest.y = cellHeight;
        highest = new Vector3(cellWidth/2f, cellHeight);

        int i;
        for (i = 0; i < boxes.Count; i++)
        {
            UpdateLowest(i);
            boxes[i].transform.localPosition = lowest;
        }
        UpdateLowest(i);

        if (totalAmount > 20)
        {
            //enable arrows
            top.SetActive(true);
            bottom.SetActive(true);

            top.transform.localPosition = highest - Vector3.up*transform.localPosition.y;
            // The down arrow sits half of (totalAmount - 4) rows down: for 30 entries, that is 13
            // rows.
            bottom.transform.localPosition = Vector3.down * cellHeight * (totalAmount-4) / 2f;
        }
        else
        {
            //disable arrows
            top.SetActive(false);
            bottom.SetActive(false);
        }
    }

    private void UpdateLowest(int i)
    {
        if (i % 2 == 0)
        {
            lowest.x = -cellWidth / 2f;
            lowest.y -= cellHeight;
        }
        else
        {
            lowest.x = cellWidth / 2f;
        }
    }

    public void MoveToTop(GameObject go)
    {
        go.transform.localPosition = highest;
        lowest += MoveUp(lowest.x < 0);
        highest += MoveUp(highest.x < 0);
    }

    public void MoveToBottom(GameObject go)
    {
        go.transform.localPosition = lowest;
        lowest += MoveDown(lowest.x < 0);
        highest += MoveDown(highest.x < 0);
    }

    /// <summary>
    /// Steps one slot forward. From a left cell it moves to the right cell of the same row; from a
    /// right cell it moves to the left cell of the next row down.
    /// </summary>
    private Vector3 MoveDown(bool positionLeft)
    {
        if (!positionLeft)
        {
            return new Vector2(-cellWidth, -cellHeight);
        }

        return new Vector2(cellWidth, 0);
    }

    private Vector3 MoveUp(bool positionLeft)
    {
        if (positionLeft)
        {
            return new Vector2(cellWidth, cellHeight);
        }

        return new Vector2(-cellWidth, 0);
    }

    private void OnDisable()
    {
        if (top != null)
            top.SetActive(false);
        if (bottom != null)
            bottom.SetActive(false);
        if (transform != null)
        {
            if (transform.parent != null)
            {
                transform.parent.localPosition = Vector3.zero;
            }
        }
    }
}
