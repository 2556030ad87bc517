// Replaces Vectrosity's VectorLine and LineType: lines drawn on screen. Nothing is drawn here.
using System;
using UnityEngine;

namespace Vectrosity
{
    /// <summary>How the points of a line join.</summary>
    public enum LineType { Continuous }

    /// <summary>A line that keeps its points, segment widths, material and settings, and the object it is drawn on.</summary>
    public class VectorLine
    {
        public Vector3[] points3;
        public Material material;
        public GameObject vectorObject;
        public bool smoothWidth;
        public int capLength;
        public int drawEnd;
        public int textureScale;
        readonly float lineWidth;
        float[] widths;

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
        {
            // Vectrosity names the object a line is drawn on "Vector " and the line's name.
            vectorObject = new GameObject("Vector " + name);
            this.material = material;
            lineWidth = width;
            Resize(points);
        }

        public static void SetCamera3D()
        {
        }

        public void Draw3D()
        {
        }

        /// <summary>Takes newPoints as the line's points; every segment gets the line's width again.</summary>
        public void Resize(Vector3[] newPoints)
        {
            points3 = newPoints;
            widths = new float[Math.Max(0, newPoints.Length - 1)];
            Array.Fill(widths, lineWidth);
        }

        public void SetWidth(float width, int index)
        {
            widths[index] = width;
        }
    }
}
