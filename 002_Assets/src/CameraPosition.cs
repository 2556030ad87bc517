using UnityEngine;

/// <summary>
/// A named camera spot in the locker room: the buttons shown there, and the spots a swipe left or
/// right pans to.
/// </summary>
public class CameraPosition : SweetMonoBehaviour
{
    public GameObject[] buttons;
    public string leftSwipe;
    public string rightSwipe;
}
