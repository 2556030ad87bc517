/*
 * Bonus target that awards bonusScore and spawns a floating "+points" text each time it is hit
 * while numBonuses is positive. The burst effect and sound play at most once per EFFECT_DELAY.
 * Once depleted, it can destroy its own game object.
 */
using UnityEngine;

public class BonusObject : SweetMonoBehaviour {

    private const float EFFECT_DELAY = 1f;

    public int bonusScore;

    /// <summary>
    /// Hits left. GotHit decrements it on every call, including after it reaches zero.
    /// </summary>
    public int numBonuses = 100000;

    public bool destroyOnDepleted;
    private float lastEffect;
    
    public int GotHit(Vector3 position, Vector3 relativeNormal) {
        int awardedPoints = 0;

        if(numBonuses > 0) {
            awardedPoints = bonusScore;
            LevelData.MainHUD.AddScore(awardedPoints);

            // Throttles the effect and sound, so hits coming faster than EFFECT_DELAY seconds
            // apart only add score and text.
            if(Time.time - lastEffect > EFFECT_DELAY) {
                CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject ("BonusEnd"), transform.position, Quaternion.Euler(270f,180f,180f), true);

                AudioManager.Instance.PlaySound("Flowerpop Bonus");
                lastEffect = Time.time;
            }

            GameObject go = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), 
                                 position + Vector3.up * 4f + Vector3.forward * 4f,
                                 Quaternion.identity);
            go.transform.up = relativeNormal;
            go.renderer.material.color = Color.Lerp(new Color(1f,0.85f,0f,1f), new Color(1f,0.4f,0f,1f), Random.Range(0f,1f));
            RotatingText rt = go.GetComponent<RotatingText>();
            rt.rotateAround = Vector3.forward;
            // The spin's direction and speed follow the x component of the hit normal.
            rt.spinSpeed = -relativeNormal.x * 50f;
            rt.startSize = Random.Range(0.2f,0.25f);
            rt.endSize = Random.Range(0.7f,0.8f);
            rt.lifeTime = Random.Range(2.5f,2.8f);
            rt.spinTime = rt.lifeTime;
            rt.movementSpeed = Random.Range(8f,12f);
            rt.alphaDelta = -0.8f;
            rt.moveLocalUp = true;
            rt.SetText("+" + awardedPoints);
        } else if (destroyOnDepleted) {
			Destroy(gameObject);
		}
        numBonuses--;

        // Returns 0 once depleted, so callers add nothing.
        return awardedPoints;
    }
}
