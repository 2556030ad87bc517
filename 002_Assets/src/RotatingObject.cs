/*
 * Spins an object about the z axis through a kinematic rigidbody. Spinning starts only after a 0.9
 * s delay and once the HUD reports its pegs initialized. Pausing stops it.
 */
using LevelSerializer;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class RotatingObject : SweetMonoBehaviour
{
    public bool rotateLeft;

    public float spinSpeed=0f;

    private Vector3 rotateAround = Vector3.forward;

    private float startDelay = 0.9f;

    void Start()
    {        
        if (rigidbody == null)
        {
            gameObject.AddComponent<Rigidbody>();
        }
        rigidbody.isKinematic = true;

        // The inspector value is scaled by 10, so 3 means 30 degrees per second. Start runs once,
        // so the scaling happens only once.
        spinSpeed *= 10;
        if (rotateLeft)
            rotateAround = Vector3.back;
    }

    void FixedUpdate()
    {
        if (GameStateContainer.currentState == GameState.PAUSED)
        {
            return;
        }

        if (startDelay > 0)
        {
            startDelay -= Time.fixedDeltaTime;
            return;
        }

        if (!LevelData.MainHUD.PegsAreInit) return;
        // Inside FixedUpdate, Time.deltaTime equals the fixed step, so at 30 degrees per second
        // each 0.02 s step adds 0.6 degrees.
        rigidbody.MoveRotation(Quaternion.Euler(transform.eulerAngles + rotateAround * spinSpeed * Time.deltaTime));
    }
}
