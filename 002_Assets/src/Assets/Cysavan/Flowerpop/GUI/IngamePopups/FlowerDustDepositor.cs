/*
 * Animates a flower dust deposit over DepositTimeInSeconds. The dust bar drains from its current
 * fill to empty, while the dream machine's blend shapes rise from the total-dust level by an
 * amount based on current dust. Init must run first to gather the bar, the blend shape targets and
 * the start values. Update then advances one normalized progress value from 0 to 1 and stops once
 * it reaches 1.
 */
using System.Linq;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.GUI.IngamePopups;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI.IngamePopups
{
    public class FlowerDustDepositor : SweetMonoBehaviour
    {
        public float DepositTimeInSeconds = 5;

        private BlendShapeTarget[] _blendShapeTargets;
        private UIFilledSprite _dustBar;

        private bool _isDone;

        private float _elapsedTime;

        private float _dustBarInitialPosition;
        private float _dreamMachineInitialPosition;
        private float _dreamMachineDelta;

        public void Init()
        {
            _dustBar = GetComponentInChildren<UIFilledSprite>();
            _blendShapeTargets =
                GetComponentsInChildren<BlendShapeControl>()
                    .SelectMany(control => control.blendShapes)
                    .ToArray();

            _dustBarInitialPosition = FlowerDustManager.Instance.CurrentDust / FlowerDustManager.Instance.maxDustPerLevel;
            _dustBar.fillAmount = _dustBarInitialPosition;

            _dreamMachineInitialPosition = FlowerDustManager.Instance.TotalDust / (float)FlowerDustManager.MAX_TOTALDUST;
            // Level gain over the whole deposit: 2500 current dust adds 0.5.
            _dreamMachineDelta = FlowerDustManager.Instance.CurrentDust / 5000f;

            SetDreamMachineLevel(0);
        }

        public void Update()
        {
            if (_isDone)
            {
                return;
            }

            // The final frame clamps progress to exactly 1, so the bar ends empty and the level
            // ends at its start value plus the delta, and then the dust effect is turned off.
            if (_elapsedTime >= 1)
            {
                _isDone = true;
                _elapsedTime = 1;

                NGUITools.SetActive(gameObject.FindChildByName("FlowerDustFX"), false);
            }

            _dustBar.fillAmount = (1 - _elapsedTime) * _dustBarInitialPosition;

            SetDreamMachineLevel(_dreamMachineDelta * _elapsedTime + _dreamMachineInitialPosition);

            // Progress is normalized: with 5 seconds at 60 fps, each frame adds about 0.0033.
            _elapsedTime += Time.deltaTime / DepositTimeInSeconds;
        }

        private void SetDreamMachineLevel(float level)
        {
            System.Array.ForEach(_blendShapeTargets, target =>
            {
                // The weight falls as the level rises, so a level of 1 gives a weight of 0.
                target.weight = 1 - level;
            });
        }
    }
}
