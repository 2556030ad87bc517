/*
 * Aims the cannon as a finger or mouse circles the cannon's on-screen position, and fires on a
 * short tap. Each held frame turns the change in direction around that center into a signed,
 * scaled angle. It adds the angle to aimPosition.x within ±23 and mirrors that value into y. The
 * press frame sets the baseline through ResetTouch, and the release frame clears the gesture.
 */
using UnityEngine;

public class IphoneController : CannonController
{
    /// <summary>
    /// Limit for aimPosition.x; y is always set to its absolute value.
    /// </summary>
    const float aimBoundary = 23;
    const float speedSensitivityModifier = 30;
    const float baseSensitivityModifier = 1.5f;

    private  float touchDuration = 0f;

    private Vector3 touchPosition;
    private Vector3 aimPosition;

    private float mouseMoveXDistance;
    private float mouseMoveYDistance;
    private Vector2 center;
    private Vector2 prevAngle;
    private float angle;
    private bool hasMoved;

    public int fingerID;

    /// <summary>
    /// The center is the cannon's viewport position, fixed when the controller is built.
    /// </summary>
    public IphoneController(PeggleCannon cannon) : base(cannon)
    {
        this.center = Camera.main.WorldToViewportPoint(cannon.transform.position);
        this.aimPosition = new Vector3(0,0, PeggleCamera.GameObjectZ);
    }

    public override void Update()
    {
        // Checked before the release reset below, so hasMoved and touchDuration still describe the
        // gesture that just ended. A tap fires only when the HUD reports the cannon ready.
        if (IsTap())
        {
            if (LevelData.MainHUD.CannonIsReddy)
            {
                cannon.shoot();
                this.hasMoved = false;
            }
        }
        if (Input.GetButtonDown("Fire1"))
        {
            ResetTouch();
        }
        else if (Input.GetButton("Fire1"))
        {
            Vector2 viewportPoint;
            if (Input.touchCount > 0)
            {
                bool fingerFound = false;
                Touch touch = Input.GetTouch(0);
                foreach (Touch current in Input.touches)
                {
                    if (current.fingerId == fingerID)
                    {
                        fingerFound = true;
                        touch = current;
                    }
                }
                // If the tracked finger is gone, the first touch becomes the tracked one with a
                // fresh baseline.
                if (!fingerFound)
                {
                    ResetTouch();
                }
                touchPosition = touch.position;
                viewportPoint = Camera.main.ScreenToViewportPoint(touch.position);
            }
            else
            {
                if (Camera.main == null)
                {
                    return;
                }
                viewportPoint = Camera.main.ScreenToViewportPoint(Input.mousePosition);
                touchPosition = Input.mousePosition;
            }

            Vector2 curAngle = (viewportPoint - this.center).normalized;

            // Signed angle in degrees from prevAngle to curAngle: the cross product's z gives the
            // sine side and the dot product the cosine side.
            this.angle = Mathf.Atan2(Vector3.Dot(Vector3.forward, Vector3.Cross(prevAngle, curAngle)), Vector3.Dot(prevAngle, curAngle)) * Mathf.Rad2Deg;                                         
            this.angle *= Vector2.Distance(viewportPoint, this.center) * baseSensitivityModifier;
            // Aiming is faster farther from the cannon, and the speed factor at most doubles it.
            // Example: a 5.7° turn from (1,0) to (0.995,0.1) at distance 0.4 gives 5.7 * 0.4 * 1.5
            // = 3.4. The 0.1 chord times 30 clamps to 2, so x moves by about 6.9.
            this.angle *= Mathf.Clamp(Vector2.Distance(curAngle, prevAngle) * speedSensitivityModifier, 1, 2);

            // Any frame that turns more than 0.2 after scaling marks the gesture as a drag, which
            // rules out a tap.
            if (Mathf.Abs(this.angle) > 0.2f)
            {
                this.hasMoved = true;
            }
            this.prevAngle = curAngle;

            touchDuration += Time.deltaTime;

            Vector3 rotate = new Vector3(this.angle,0,0);

            this.aimPosition += rotate;

            this.aimPosition.x = Mathf.Clamp(this.aimPosition.x,-aimBoundary, aimBoundary);

            this.aimPosition.y = Mathf.Abs(this.aimPosition.x);

            this.lastPosition = this.aimPosition;
        }

        if (Input.GetButtonUp("Fire1"))
        {
            touchDuration = 0f;
            prevAngle = Vector3.zero;
            this.hasMoved = false;
        }

        RotateCannon(aimPosition);
    }

    private void ResetTouch()
    {
        this.angle = 0f;

        if (Input.touchCount > 0)
        {
            prevAngle = (Vector2)Camera.main.ScreenToViewportPoint(Input.GetTouch(0).position) - this.center;
            prevAngle = prevAngle.normalized;
            fingerID = Input.GetTouch(0).fingerId;
        }
        else if (Camera.main != null)
        {
            prevAngle = (Vector2)Camera.main.ScreenToViewportPoint(Input.mousePosition) - this.center;
            prevAngle = prevAngle.normalized;
        }

    }

    /// <summary>
    /// A tap is a release that never moved, is not over a UI object and lasted at most 0.35 s of
    /// held frames.
    /// </summary>
    private bool IsTap()
    {
        return Input.GetButtonUp("Fire1") && !hasMoved && UICamera.hoveredObject == null && touchDuration <= 0.35f; 
    }
}
