using System.Collections;
using UnityEngine;

/// <summary>
/// The golden nut's special combo: for a second it knocks the pegs it can change out of its way,
/// scoring each, so it can fall on to the finish.
/// </summary>
public partial class GoldenNutPeg
{
    private IEnumerator StartCombo()
    {
        // nutTimeOut counts down in Update, so a combo while one runs is ignored.
        if (nutTimeOut > 0)
        {
            yield break;
        }
        nutTimeOut = 1f;
        while (nutTimeOut > 0 && !IsCollected)
        {
            foreach (Collider col in Physics.OverlapSphere(transform.position, 2f))
            {
                PegBase peg = col.GetComponent<PegBase>();
                if (peg == null || peg == this || peg.isDestroyed || !changeablePegs.Contains(peg.pegType))
                {
                    continue;
                }
                LevelData.MainHUD.AddScore(peg.GetBaseScore(), peg.transform.position);
                peg.KillPeg();
            }
            yield return null;
        }
    }
}
