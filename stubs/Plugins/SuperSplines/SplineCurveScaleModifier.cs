// Replaces SuperSplines' SplineCurveScaleModifier: scales a spline mesh along a curve.
using UnityEngine;

/// <summary>Keeps its scale curve.</summary>
public class SplineCurveScaleModifier : MonoBehaviour
{
    public AnimationCurve scaleCurve = new AnimationCurve();
}
