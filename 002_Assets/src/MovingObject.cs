/*
 * Moves an object along a list of waypoints, either looping or ping-ponging, after a short start
 * delay. Movement is either a constant-speed step or a smoothed glide, and can optionally turn a
 * cart to face its direction. Objects with a collider get a kinematic rigidbody so they move by
 * MovePosition. Movement stays in the object's own z plane. Serialize and Deserialize store the
 * settings and waypoint x/y positions as JSON, and rebuild the waypoints as new GameObjects.
 */
using LevelSerializer;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class MovingObject : SweetMonoBehaviour, SerializeManually
{
    public float movementSpeed = 1f;

    public bool loopMovement;

    public bool smoothMove;

    public float smoothTime = 1f;

    public Transform[] waypoints;

    public bool RotateCartAtEnd;

    private Transform currentWP;

    private int currentWPIndex;

    private bool hasCollider;

    private float originalZ;

    private Vector3 velocity;

    public float TurningSpeed = 8f;

    private bool movingRight = true;

    private Quaternion rotRight = Quaternion.Euler(0f, 0f, 0f);

    private Quaternion rotLeft = Quaternion.Euler(0f, 180f, 0f);

    private float startDelay = 0.9f;

    void Start()
    {
        // Without a first waypoint the component removes itself, so Update never runs.
        if (waypoints[0] == null)
        {
            Destroy(this);
            return;
        }

        // A collider moved directly would not push other bodies properly, so a kinematic rigidbody
        // is added and the movement goes through MovePosition.
        if (collider != null)
        {
            hasCollider = true;
            if (rigidbody == null)
            {
                gameObject.AddComponent<Rigidbody>();
                rigidbody.isKinematic = true;
            }
        }

        currentWP = waypoints[currentWPIndex];
        originalZ = transform.position.z;
        // Every waypoint is flattened onto the object's z, so the distance and arrival checks only
        // involve x and y.
        foreach (Transform tWP in waypoints)
        {
            tWP.position = new Vector3(tWP.position.x, tWP.position.y, originalZ);
        }
    }

    void Update()
    {
        if (GameStateContainer.currentState == GameState.PAUSED)
        {
            return;
        }

        // The 0.9 s delay counts down only on unpaused frames, because the pause check returns
        // first.
        if (startDelay > 0)
        {
            startDelay -= Time.deltaTime;
            return;
        }

        Vector3 tVec = Vector3.zero;

        if (smoothMove)
        {
            // In smooth mode movementSpeed is the maximum speed for SmoothDamp. Otherwise it is
            // the constant speed: at speed 1 and a 0.02 s frame the step is 0.02 units.
            tVec = Vector3.SmoothDamp(transform.position, currentWP.position, ref velocity, smoothTime, movementSpeed, Time.deltaTime);
        }
        else
        {
            tVec = Vector3.MoveTowards(transform.position, currentWP.position, movementSpeed * Time.deltaTime);
        }

        tVec.z = originalZ;

        if (hasCollider)
        {
            rigidbody.MovePosition(tVec);
        }
        else
        {
            transform.position = tVec;
        }
        

        // Arrival means x and y fall in the same whole-unit cell. For example, (2.1, 3.9) counts
        // as at (2.8, 3.0), while -0.1 and 0.1 do not match, because they floor to -1 and 0.
        if (Mathf.FloorToInt(transform.position.x) == Mathf.FloorToInt(currentWP.position.x) &&
            Mathf.FloorToInt(transform.position.y) == Mathf.FloorToInt(currentWP.position.y))
        {
            // In ping-pong mode the direction flips at either end of the list. In loop mode
            // movingRight stays true, so the index only counts upward.
            if (!loopMovement)
            {
                if (currentWPIndex == 0)
                    movingRight = true;
                else if (currentWPIndex == waypoints.Length - 1)
                    movingRight = false;
            }

            // With a single waypoint the index stays at 0, and the object just stays at that
            // point.
            currentWPIndex += waypoints.Length > 1 ? (movingRight ? 1 : -1) : 0;

            // Looping wraps from past the last waypoint back to index 0. For example, with 3
            // waypoints, index 3 becomes 0.
            if (loopMovement && currentWPIndex == waypoints.Length)
                currentWPIndex = 0;

            currentWP = waypoints[currentWPIndex];
        }

        // The cart eases toward 0° yaw when moving right and 180° when moving left. Because
        // direction only changes in ping-pong mode, a looping cart never turns.
        if (RotateCartAtEnd)
        {
            if (movingRight)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, rotRight, TurningSpeed * Time.deltaTime);
            }
            else
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, rotLeft, TurningSpeed * Time.deltaTime);
            }
        }
    }

    #region Serialization

    public JObject Serialize()
    {
        var jObj = new JObject();
        jObj.Add(new JProperty("loopMovement", loopMovement));
        jObj.Add(new JProperty("smoothMove", smoothMove));
        jObj.Add(new JProperty("movementSpeed", movementSpeed));
        jObj.Add(new JProperty("smoothTime", smoothTime));
        var arr = new JArray();
        foreach (var waypoint in waypoints)
        {
            if (waypoint == null)
                continue;


            var JWayPointsObject = new JObject();
            // Only x and y are stored, rounded to two decimals, so 1.234 is saved as 1.23.
            JWayPointsObject.Add(new JProperty("position", new object[] { Mathf.Round(waypoint.position.x*100f)/100f, Mathf.Round(waypoint.position.y * 100f) / 100f }));
            arr.Add(JWayPointsObject);
        }
        jObj.Add(new JProperty("waypoints", arr));
        return jObj;
    }

    /// <summary>
    /// Each stored position becomes a new GameObject at this object's current z, replacing any
    /// waypoints set in the editor.
    /// </summary>
    public void Deserialize(JObject j)
    {
        loopMovement = (bool)j["loopMovement"];
        smoothMove = (bool)j["smoothMove"];
        movementSpeed = (float)j["movementSpeed"];
        smoothTime = (float)j["smoothTime"];

        JArray waypointsjArr = (JArray)j["waypoints"];
        waypoints = new Transform[waypointsjArr.Count];

        for (int i = 0; i < waypointsjArr.Count; i++)
        {
            Vector3 tVec = Vector3.zero;
            var jObjWaypoint = (JObject)waypointsjArr[i];
            var jObjPos = (JArray)jObjWaypoint["position"];
            tVec.x = (float)jObjPos[0];
            tVec.y = (float)jObjPos[1];
            var waypointObject = new GameObject();
            waypointObject.transform.position = new Vector3(tVec.x, tVec.y, transform.position.z);
            waypoints[i] = waypointObject.transform;
        }
    }

    #endregion
}
