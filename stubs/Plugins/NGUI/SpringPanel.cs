// Replaces NGUI's SpringPanel: springs a draggable panel to a position.
using UnityEngine;

/// <summary>Moves its object's local position towards the target each frame (faster for a higher strength) and switches itself off on arrival.</summary>
public class SpringPanel : MonoBehaviour
{
    Vector3 target;
    float strength;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel spring = go.GetComponent<SpringPanel>();
        if (spring == null)
        {
            spring = go.AddComponent<SpringPanel>();
        }
        spring.target = pos;
        spring.strength = strength;
        spring.enabled = true;
        return spring;
    }

    void Update()
    {
        Vector3 pos = Vector3.Lerp(transform.localPosition, target, Mathf.Clamp01(strength * Time.deltaTime));
        if ((pos - target).sqrMagnitude < 0.01f)
        {
            pos = target;
            enabled = false;
        }
        transform.localPosition = pos;
    }
}
