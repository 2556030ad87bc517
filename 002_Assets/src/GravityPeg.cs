/*
 * Each hit turns the world gravity 90° about z before the normal hit runs.
 */
using UnityEngine;

public class GravityPeg : NormalPeg {

    public override int GotHit(GameObject hitBy, int damage) {

        Quaternion grav90 = Quaternion.AngleAxis(90, Vector3.forward);
        Physics.gravity = grav90 * Physics.gravity;

        return base.GotHit(hitBy, damage);
    }
}
