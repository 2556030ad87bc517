/*
 * Counts delay down by each frame's time and deactivates its own object once the value reaches
 * zero; with the default of 0, it hides on the first frame.
 */
using UnityEngine;

public class FadePlaneFailsafe : SweetMonoBehaviour
{
    public float delay = 0f;

    private bool stopped = false;

    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
        if (stopped) { return; }
        delay -= Time.deltaTime;

        if (delay <= 0f)
        {
            gameObject.SetActive(false);
            stopped = true;
        }
    }
}
