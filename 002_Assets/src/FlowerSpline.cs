/*
 * Spawns NumberOfFlowers copies of the library "Peg" object, spaced evenly by distance along the
 * child Spline.
 */
using UnityEngine;

public class FlowerSpline : SweetMonoBehaviour {
    public int NumberOfFlowers = 10;

    private void Start() {
        GameObject flower = GameLibrary.GetObject("Peg");

        Spline s = GetComponentInChildren<Spline>();
        // With a length of 20 and 10 flowers the spacing is 2, so flowers sit at distances 0
        // through 18 and none at the spline's end.
        float splineSecLength = s.Length / NumberOfFlowers;
        for(int i = 0; i < NumberOfFlowers; i++) {
            GameObject spawn = (GameObject)Instantiate(flower);
            float normalized = s.ConvertDistanceToNormalizedParameter(splineSecLength * (float)i);
            Vector3 pos = s.GetPositionOnSpline(normalized);
            spawn.transform.position = pos;
        }
    }
}
