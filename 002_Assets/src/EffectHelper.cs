/*
 * Static helpers that spawn celebration effects and sounds. The milestone threshold is shared
 * static state: CheckMilestone raises it and InbetweenShots resets it to 20.
 */
using UnityEngine;

public class EffectHelper {

    private static int nextMilestone = 20;

    private static Vector3 center = new Vector3(0f,5f,15f);

    public static void CheckMilestone(Vector3 position) {
        if(LevelData.MainHUD.addedPegCountBonus >= nextMilestone) {
            AudioManager.Instance.PlaySound("Nutz Bonus");
            CFX_SpawnSystem.GetNextObject (GameLibrary.GetObject ("NUTZ"), center, Quaternion.identity, true);
            // The threshold doubles after each milestone: 20, then 40, then 80, until
            // InbetweenShots resets it.
            nextMilestone *= 2;
        }
    }

    public static void CheckSkillshot(IPeg peg, float hangTime, float travelDistance, Vector3 position) {
        if(peg.IsRequired()) {
            // Only required pegs count, and either more than 2 seconds of hang time or more than
            // 15 units travelled qualifies.
            if(hangTime > 2f || travelDistance > 15f) {
                CFX_SpawnSystem.GetNextObject (GameLibrary.GetObject ("Amazing Shoot"), center, Quaternion.identity, true);
                AudioManager.Instance.PlaySound("Incredible Shot");
            }
        }
    }

    public static void InbetweenShots() {
        nextMilestone = 20;
    }

    public static void SpawnTryAgain() {
        GameObject go = GameLibrary.GetObject("LooserLuck");
        CFX_SpawnSystem.GetNextObject (go, go.transform.position, Quaternion.identity, true);
        AudioManager.Instance.PlaySound("Combo Hit");
        // Also grants one extra ball through the HUD.
        LevelData.MainHUD.AddBallsWithoutAutomaticReload(1);
    }

    
}
