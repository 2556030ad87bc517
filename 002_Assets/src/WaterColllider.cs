/*
 * When a ball enters the water trigger, plays a splash sound and spawns a flat splash effect at
 * the water surface, plus a burst effect aimed along the ball's motion.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class WaterColllider : SweetMonoBehaviour
{
    public GameObject WaterEffect, DirectionalWaterEffect;
    private float YCoordOfWater = -14.25775f;

    void OnTriggerEnter(Collider col)
    {
        if (col.tag != "Ball") return;

        //Play water animation
        Vector3 tempPos = col.transform.position;
        // The splash keeps the ball's x and z but sits at the fixed water surface height.
        tempPos.y = YCoordOfWater;
        Instantiate(WaterEffect, tempPos, Quaternion.Euler(90f, 0f, 0f));

        AudioManager.Instance.PlaySound("Water Splash");

        // burst effect
        var waterSplash = (GameObject)Instantiate(DirectionalWaterEffect, tempPos, Quaternion.identity);
        // The burst faces the ball's direction of travel.
        waterSplash.transform.forward = col.rigidbody.velocity.normalized; 
    }
}
