/*
 * Shows the flower dust total as a fluid level. Whenever FlowerDustManager's total differs from
 * the last value seen, child blend-shape weights are set from the fill ratio and a fluid particle
 * child is toggled. A ping-pong scale tween plays once the total reaches the spin cost.
 */
using System.Linq;
using UnityEngine;
using Assets.Cysavan.Extensions;

internal class FlowerDustContainer : SweetMonoBehaviour
{
    private int totalDust;

    public void Start()
    {
        UpdateFluid();
    }

    public void Update()
    {
        if (totalDust != FlowerDustManager.Instance.TotalDust)
        {
            UpdateFluid();
        }
    }

    private void UpdateFluid()
    {
        //HACK - scale so tween works at mainmenu
        transform.localScale = Vector3.one;

        totalDust = FlowerDustManager.Instance.TotalDust;
        // The fill ratio is TotalDust divided by MAX_TOTALDUST. A half-full store gives 0.5, so
        // every blend weight becomes 0.5.
        var fluidFillLevel = FlowerDustManager.Instance.TotalDust / (float)FlowerDustManager.MAX_TOTALDUST;

        foreach (var target in GetComponentsInChildren<BlendShapeControl>().SelectMany(control => control.blendShapes).ToArray())
        {
            // The weight falls as the fill rises: an empty store gives 1 and a full one gives 0.
            target.weight = 1.0f - fluidFillLevel;
        }

        var fluidParticleObj = gameObject.FindChildByName("FluidParticle");
        fluidParticleObj.SetActive(FlowerDustManager.Instance.TotalDust >= SlotManager.SPIN_COST);

        if (FlowerDustManager.Instance.TotalDust >= SlotManager.SPIN_COST)
        {
            // At fill 0 the tween targets 1.05 × 1.025, and at fill 1 it targets 1.2 × 1.1. The
            // scale is reset to one first, so each tween starts from the same size.
            var targetScaleX = Mathf.Lerp(1.05f, 1.2f, fluidFillLevel);
            var targetScaleY = Mathf.Lerp(1.025f, 1.1f, fluidFillLevel);
            var tween = TweenScale.Begin(gameObject, 0.7f, new Vector3(targetScaleX, targetScaleY, 1.0f));
            tween.style = UITweener.Style.PingPong;
        }
    }

}
