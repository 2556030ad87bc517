using UnityEngine;

/// <summary>
/// A firework effect that takes one of its colours at random each time it is spawned.
/// </summary>
public class Fireworks : SweetMonoBehaviour
{
    public Color[] Colors = { Color.red, Color.yellow, Color.green, Color.cyan, Color.white };

    public void SetStartColor()
    {
        Color color = Colors[Random.Range(0, Colors.Length)];
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.material.color = color;
        }
    }
}
