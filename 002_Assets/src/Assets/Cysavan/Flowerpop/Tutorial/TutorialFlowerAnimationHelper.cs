/*
 * Animates a tutorial flower: ResetAnimation zeroes the first blend-shape weight of each control,
 * and UnfurlFlower plays a hit effect and raises the matching weight each frame.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Cysavan.Flowerpop.Tutorial
{
    public class TutorialFlowerAnimationHelper : SweetMonoBehaviour
    {
        public BlendShapeControl[] BlendShapes;
        public ParticleSystem[] HitEffects;
        public float Speed;

        public void ResetAnimation()
        {
            foreach (var bs in BlendShapes)
            {
                bs.blendShapes[0].weight = 0;
            }
        }

        public void UnfurlFlower(int hitIndex)
        {
            // hitIndex is 1-based, so hit 1 uses HitEffects[0] and BlendShapes[0].
            hitIndex -= 1;
            HitEffects[hitIndex].Play(true);
            StartCoroutine(UnfurlFlowerCo(BlendShapes[hitIndex]));
        }

        IEnumerator UnfurlFlowerCo(BlendShapeControl control)
        {

            float t = 0;
            while (t < 1)
            {
                control.blendShapes[0].weight = t;
                // At Speed 2 the weight reaches 1 after about half a second.
                t += Time.deltaTime * Speed;
                yield return null;
            }
        }
    }
}
