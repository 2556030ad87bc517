// Replaces SuperSplines' SplineMesh: a mesh built along a spline. No mesh is built here.
using UnityEngine;

/// <summary>Keeps its segment count; UpdateMesh builds nothing.</summary>
public class SplineMesh : MonoBehaviour
{
    public int segmentCount;

    public void UpdateMesh()
    {
    }
}
