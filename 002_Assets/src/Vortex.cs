using System.Collections;
using UnityEngine;

/// <summary>
/// Pulls captured pegs toward its own position at a speed that keeps rising. Each peg that reaches
/// the vortex is removed and its score is accumulated. Once no live targets remain, the total is
/// awarded with a multiplier for the number of targets, shown as floating text, and the vortex
/// destroys itself.
/// </summary>
public class Vortex : SweetMonoBehaviour
{
    private float totalScore;
    private float totalTargets;

    public ArrayList targets = new ArrayList();
    public float speed = 5f;

    void Update()
    {
        var stillTrackingTargets = false;
        // totalTargets keeps the largest list size seen. Removed pegs stay in the list and are
        // skipped as null.
        if (targets.Count > totalTargets)
        {
            totalTargets = targets.Count;
        }

        foreach (GameObject targetObj in targets)
        {
            if (targetObj == null) continue;

            stillTrackingTargets = true;
            // Speed grows once per live target per frame, so more targets make the pull accelerate
            // faster.
            speed += 0.25f * Time.deltaTime;
            targetObj.transform.position = Vector3.MoveTowards(targetObj.transform.position, transform.position, speed * Time.deltaTime);

            // Capture uses the same whole-unit cell test for x and y as the other movers.
            if (Mathf.FloorToInt(transform.position.x) == Mathf.FloorToInt(targetObj.transform.position.x) &&
                Mathf.FloorToInt(transform.position.y) == Mathf.FloorToInt(targetObj.transform.position.y))
            {
                killObject(targetObj);
            }
        }

        // This also triggers when the list is empty, so a vortex with no targets on its first
        // Update is destroyed immediately.
        if (!stillTrackingTargets)
        {
            // The multiplier is 0.2 per target, clamped from 1 to 10. For example, 3 targets give
            // 1x, 10 give 2x, and 50 or more give 10x.
            totalScore = totalScore * Mathf.Clamp(totalTargets * 0.2f, 1, 10);
            if (totalScore > 0)
            {
                LevelData.MainHUD.AddScore(Mathf.CeilToInt(totalScore));

                var textObj = (GameObject)Instantiate(GameLibrary.GetObject("RotatingText"), transform.position, Quaternion.identity);
                textObj.renderer.material.color = Color.red;
                var text = textObj.GetComponent<RotatingText>();
                text.startSize = 0.75f;
                text.endSize = 1;
                text.lifeTime = 1.5f;
                text.delta = new Vector3(0, 1, 0);
                text.SetText("+" + totalScore);
            }
            Destroy(gameObject);
        }
    }

    public void AddTarget(GameObject g)
    {
        // Only destructible pegs are taken. Marking each one destroyed keeps it from being counted
        // or taken again elsewhere.
        var peg = (IPeg)g.GetComponent(typeof(IPeg));
        if (peg == null) return;
        if (!peg.IsDestructable()) return;

        peg.SetIsDestroyed();
        targets.Add(g);
    }

    void killObject(GameObject g)
    {
        try
        {
            var peg = (IPeg)g.GetComponent(typeof(IPeg));
            if (peg != null)
            {
                // A peg's score is its remaining health, clamped to 1–30, times its base score.
                // For example, health 3 and base 100 give 300.
                totalScore += Mathf.Clamp(peg.healthLeft(), 1, 30) * peg.GetBaseScore();
                peg.RemovePeg();
            }
            else
            {
                Destroy(g);
            }
        }
        catch
        {
            Destroy(g);
        }
    }
}
