/*
 * Aims at the world point under the mouse, on the game-object plane, while the button is held, and
 * fires on release. Both are skipped while the pointer is over a UI object.
 */
using UnityEngine;

public class PcController : CannonController
{


    public PcController(PeggleCannon cannon) : base(cannon)
    {
    }

    public override void Update()
    {
        if (Input.GetButton("Fire1") && UICamera.hoveredObject == null) {

            Vector3 target = Input.mousePosition;

            // Presses in the top 22 pixels of the screen leave the aim unchanged.
            if (target.y >= Screen.height-22)
                return;

            target.z = PeggleCamera.GameObjectZ - Camera.main.transform.position.z;
            Vector3 targetPos = Camera.main.ScreenToWorldPoint(target);

            targetPos.z = PeggleCamera.GameObjectZ;


            this.lastPosition = targetPos;
            RotateCannon(targetPos);
        }
        if (Input.GetButtonUp("Fire1"))
        {
            if (UICamera.hoveredObject == null) {
                cannon.shoot();
            }
        }
    }
}
