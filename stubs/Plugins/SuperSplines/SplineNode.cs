// Replaces SuperSplines' SplineNode.
using UnityEngine;

/// <summary>Marks a child object of a Spline as one of its nodes; the node is at the object's position.</summary>
public class SplineNode : MonoBehaviour
{
}
