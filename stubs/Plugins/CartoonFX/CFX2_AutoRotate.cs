// Replaces Cartoon FX's CFX2_AutoRotate.
using UnityEngine;

/// <summary>Rotates its object by speed (degrees per second on each axis).</summary>
public class CFX2_AutoRotate : MonoBehaviour
{
    public Vector3 speed;

    void Update()
    {
        transform.Rotate(speed * Time.deltaTime);
    }
}
