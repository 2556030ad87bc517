/*
 * Each frame, shows the player's life count and, while lives are below the maximum, a mm:ss
 * countdown to the next life with the plus sign visible. At maximum lives it hides the plus sign
 * and shows a localized message instead.
 */
using System;
using UnityEngine;
using Assets.Cysavan.AdventureFramework.i18n;

namespace Assets.Cysavan.Flowerpop.GUI
{
    public class LifeCounter : SweetMonoBehaviour
    {
        public TextMesh NumLivesLabel;
        public TextMesh TimeLeftLabel;
        public TextMesh PlusLabel;

        public void Update()
        {
            if (NumLivesLabel)
            {
                NumLivesLabel.text = "x" + LifeManager.Instance.Lives;
            }

            if (!TimeLeftLabel)
            {
                return;
            }

            if (!LifeManager.Instance.HasMaxLives)
            {
                PlusLabel.gameObject.SetActive(true);
                var timeUntilLife = LifeManager.Instance.TimeUntilNextLife;

                // A negative remaining time leaves the previous label text in place. For example,
                // 125 seconds left shows as 02:05.
                if (timeUntilLife.TotalSeconds >= 0)
                {
                    TimeLeftLabel.text = String.Format("{0:00}:{1:00}", timeUntilLife.Minutes, timeUntilLife.Seconds);
                }
            }
            else
            {
                PlusLabel.gameObject.SetActive(false);
                TimeLeftLabel.text = TextResource.GetString("lifeCounter.maxLivesMessage");
            }
        }
    }
}
