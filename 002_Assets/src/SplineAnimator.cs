/*
 * Moves an object along a spline, driven by accumulated time times speed. Time is mapped to a 0–1
 * spline parameter by the chosen wrap mode, with an optional offset. Collider objects move by
 * rigidbody while the parameter advances smoothly, and are set directly on jumps. Serialize stores
 * the spline by instance ID. Deserialize records this animator in a static map keyed by that ID,
 * so the spline can be linked up afterwards.
 */
using System.Collections.Generic;
using LevelSerializer;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class SplineAnimator : SweetMonoBehaviour, SerializeManually
{
    public Spline spline;
    public float speed = 1;
    public float offSet = 0;
    public float passedTime = 0;
    public WrapMode wrapMode = WrapMode.Once;

    private bool hasCollider = false;
    private float lastclampedParam;
    public static Dictionary<int, List<SplineAnimator>> SplineMappings = new Dictionary<int, List<SplineAnimator>>();


	void Start ()
	{
	    if (collider != null)
	    {
	        hasCollider = true;
            if (rigidbody == null)
            {
                gameObject.AddComponent<Rigidbody>();
                rigidbody.isKinematic = true;
            }
	    }
    }
	
	void Update ()
	{
	    if (GameStateContainer.currentState == GameState.PAUSED)
	    {
	        return;
	    }

	    if (!LevelData.MainHUD.PegsAreInit) return;

        float delta = Time.deltaTime * speed;
	    passedTime += delta;
	    // For example, passedTime 1.3 with offset 0 gives 0.3 under Loop, 0.7 under PingPong, and
	    // 1 under Once or ClampForever.
	    var clampedParam = WrapValue(passedTime + offSet, 0, 1, wrapMode);

	    var diff = Mathf.Abs(clampedParam - lastclampedParam);

        // A step only counts as smooth when the parameter change matches this frame's delta within
        // 0.01. A wrap from 1 back to 0 fails that test, so the body is placed directly rather
        // than swept through the scene. Objects named SpawnBallPeg are always placed directly.
        if (hasCollider && CheckIfApproximately(delta, diff) && gameObject.name != "SpawnBallPeg")
		{
            rigidbody.MovePosition(spline.GetPositionOnSpline(clampedParam));
		}
	    else
	    {
	        transform.position = spline.GetPositionOnSpline(clampedParam);
	    }

	    lastclampedParam = clampedParam;
    }

    private bool CheckIfApproximately(float delta, float diff)
    {
        // For example, with delta 0.016, parameter changes from 0.006 to 0.026 pass.
        return diff >= delta - 0.01f && diff <= delta + 0.01f;
    }

    private float WrapValue(float v, float start, float end, WrapMode wMode)
    {
        switch (wMode)
        {
            case WrapMode.Once:
            case WrapMode.ClampForever:
                return Mathf.Clamp(v, start, end);
            case WrapMode.Default:
            case WrapMode.Loop:

                // Default is treated the same as Loop.
                return Mathf.Repeat(v, (end - start)) + start;
            case WrapMode.PingPong:
                return Mathf.PingPong(v, (end - start)) + start;
            default:
                return v;
        }
    }

    #region Seialization
    public JObject Serialize()
    {
        return new JObject { 
                    new JProperty("speed", speed),
                    new JProperty("offSet", offSet),
                    new JProperty("wrapMode", wrapMode),
                    new JProperty("spline", spline.GetInstanceID())
            };
    }

    /// <summary>
    /// offSet is optional in stored data and keeps its current value when absent. This animator is
    /// appended to the list for its stored spline ID. Nothing here ever removes entries from the
    /// static map.
    /// </summary>
    public void Deserialize(JObject j)
    {
        speed = (float)j["speed"];
        if (j["offSet"] != null)
        {
            offSet = (float) j["offSet"];
        }
        wrapMode = (WrapMode)(int)j["wrapMode"];
        int splineId = (int)j["spline"];

        List<SplineAnimator> list;
        if (!SplineMappings.TryGetValue(splineId, out list))
        {
            list = new List<SplineAnimator>();
            SplineMappings.Add(splineId, list);
        }

        list.Add(this);
    }
    #endregion
}
