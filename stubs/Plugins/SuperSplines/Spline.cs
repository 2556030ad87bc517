// Replaces SuperSplines' Spline: a path through its nodes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path through the SplineNodes of its child objects, in child order, walked in straight lines between the
/// nodes' positions. The modes are kept; positions are computed from the nodes on each call.
/// </summary>
public class Spline : MonoBehaviour
{
    public enum InterpolationMode { Hermite, Bezier, BSpline, Linear }

    public enum RotationMode { None, Tangent }

    public InterpolationMode interpolationMode;
    public RotationMode rotationMode;

    public SplineNode[] SplineNodes
    {
        get
        {
            List<SplineNode> nodes = new List<SplineNode>();
            foreach (Transform child in transform)
            {
                SplineNode node = child.GetComponent<SplineNode>();
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            return nodes.ToArray();
        }
    }

    /// <summary>The path length, in whole units.</summary>
    public int Length
    {
        get { return (int)PathLength(); }
    }

    /// <summary>Adds a child object with a SplineNode at the end of the path and returns it.</summary>
    public GameObject AddSplineNode()
    {
        GameObject go = new GameObject("SplineNode");
        go.AddComponent<SplineNode>();
        go.transform.parent = transform;
        return go;
    }

    public void RemoveSplineNode(SplineNode node)
    {
        DestroyImmediate(node.gameObject);
    }

    /// <summary>Nothing to rebuild: positions are computed from the nodes on each call.</summary>
    public void UpdateSpline()
    {
    }

    /// <summary>The share of the path length that distance is, clamped to 0..1.</summary>
    public float ConvertDistanceToNormalizedParameter(float distance)
    {
        float length = PathLength();
        return length > 0f ? Mathf.Clamp01(distance / length) : 0f;
    }

    /// <summary>The point at share t (0..1) of the path length from the first node.</summary>
    public Vector3 GetPositionOnSpline(float t)
    {
        SplineNode[] nodes = SplineNodes;
        if (nodes.Length == 0)
        {
            return transform.position;
        }
        float left = Mathf.Clamp01(t) * PathLength();
        for (int i = 1; i < nodes.Length; i++)
        {
            Vector3 a = nodes[i - 1].transform.position;
            Vector3 b = nodes[i].transform.position;
            float d = Vector3.Distance(a, b);
            if (d > 0f && left <= d)
            {
                return a + (b - a) * (left / d);
            }
            left -= d;
        }
        return nodes[nodes.Length - 1].transform.position;
    }

    float PathLength()
    {
        SplineNode[] nodes = SplineNodes;
        float length = 0f;
        for (int i = 1; i < nodes.Length; i++)
        {
            length += Vector3.Distance(nodes[i - 1].transform.position, nodes[i].transform.position);
        }
        return length;
    }
}
