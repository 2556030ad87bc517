using System.Collections;
using UnityEngine;

/// <summary>
/// Dawn the owl on the world map: she sits by the next level's button and, the first time the map
/// shows in a session, flies there with her text bubble open.
/// </summary>
public class DawnOwl : SweetMonoBehaviour
{
    public GameObject TextBubble;
    public Vector3 Offset = new Vector3(2f, 1f, 0f);
    public float FlightSeconds = 1.5f;

    public void PositionDawnOwl()
    {
        ILevelButton next = WorldAction.NextLevelButton();
        if (next == null)
        {
            return;
        }
        Vector3 target = next.WayPoint.position + Offset;
        // The start of each session sets "dawnOwlHasFlown" to "false".
        if (UserPrefs.GetString("dawnOwlHasFlown") == "true")
        {
            transform.position = target;
            return;
        }
        UserPrefs.SetString("dawnOwlHasFlown", "true");
        TextBubble.SetActive(true);
        StartCoroutine(FlyTo(target));
    }

    public void DisableTextBubble()
    {
        TextBubble.SetActive(false);
    }

    private IEnumerator FlyTo(Vector3 target)
    {
        Vector3 start = transform.position;
        for (float t = 0; t < 1f; t += Time.deltaTime / FlightSeconds)
        {
            transform.position = Vector3.Lerp(start, target, t);
            yield return null;
        }
        transform.position = target;
    }
}
