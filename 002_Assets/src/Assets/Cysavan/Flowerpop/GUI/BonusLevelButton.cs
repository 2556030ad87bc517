/*
 * Runs a bonus-level button on the world map. Init sets it locked or unlocked from the star
 * counter and shows one earned-star marker. Update pulses a crater material's tint between two
 * colors. OnClick runs a press animation, then either shows a locked tooltip or passes the button
 * to the main menu. The isShowingLocked flag is set in OnClick and cleared at the end of
 * ClickEffect, so clicks are ignored while that coroutine runs.
 */
using System;
using System.Collections;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.AdventureFramework.TooltipPopup;
using Assets.Cysavan.Extensions;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI
{
    class BonusLevelButton : SweetMonoBehaviour, ILevelButton
    {
        public GameObject CraterObject;
        public Color[] Colors;
        public GameObject[] stars;
        public float Speed;
        public GameObject MeteorImpact;
        public Transform WayPointTransform;
        public GameObject UnlockedGameObject;
        public GameObject LockedGameObject;
        public GameObject TweenLockedButton;
        public GameObject TweenUnlockedButton;
        public bool isLocked = true;
        private bool isShowingLocked = false;

        public int LevelIndex { get; set; }
        public MapSettings Settings { get; set; }

        public Transform WayPoint
        {
            get { return WayPointTransform; }
        }

        public void Init(StarCounter starCounter)
        {
            // Settings are fetched for LevelIndex whether or not the level is unlocked, so
            // LevelIndex must be assigned before Init is called.
            Settings = MapSettingsManager.Instance.GetLevelSettings(LevelIndex);

            if (starCounter.IsAllStarsCollected())
            {
                isLocked = false;
                UnlockedGameObject.SetActive(true);
                LockedGameObject.SetActive(false);

                // All three markers are hidden first so at most one stays visible. For example,
                // Stars == 2 activates only stars[1], and a count of 0 or above 3 shows none.
                stars[0].SetActive(false);
                stars[1].SetActive(false);
                stars[2].SetActive(false);

                if (Stars == 3) stars[2].SetActive(true);
                if (Stars == 2) stars[1].SetActive(true);
                if (Stars == 1) stars[0].SetActive(true);

            }
            else
            {
                isLocked = true;
                UnlockedGameObject.SetActive(false);
                LockedGameObject.SetActive(true);
            }
        }
        
        public void Update()
        {
            // Update throws on every frame unless Colors holds exactly two entries, because the
            // Lerp below reads indices 0 and 1.
            if (Colors.Length != 2)
            {
                throw new Exception("must have 2 colors");
            }

            var material = CraterObject.renderer.materials[0];
            // PingPong moves t from 0 up to 1 and back. With Speed 0.5, one full cycle of the tint
            // takes 4 seconds.
            var t = Mathf.PingPong(Time.time * Speed, 1);
            var color = Color.Lerp(Colors[0], Colors[1], t);

            material.SetColor("_TintColor", color);
        }

        public void OnClick()
        {
            // Clicks are dropped unless the game is RUNNING, while an earlier click is still being
            // handled, or while a main-menu modal is open.
            if (GameStateContainer.currentState != GameState.RUNNING)
                return;

            if (isShowingLocked)
                return;

            var mainMenu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
            if (mainMenu.modalIsOpen())
                return;

            // This is set here and cleared at the end of ClickEffect, so the button stays
            // unresponsive until the press animation and any tooltip finish.
            isShowingLocked = true;

            StartCoroutine(ClickEffect());
        }

        IEnumerator ClickEffect()
        {
            var buttonToTween = isLocked ? TweenLockedButton : TweenUnlockedButton;
            // The chosen button shrinks to 0.8 over 0.1 s and then returns to 1 over 0.1 s. The
            // second wait of 0.2 s adds an extra 0.1 s before the click is acted on.
            var tween = TweenScale.Begin(buttonToTween, 0.1f, Vector3.one * 0.8f);
            tween.method = UITweener.Method.Linear;
            yield return new WaitForSeconds(0.1f);
            tween = TweenScale.Begin(buttonToTween, 0.1f, Vector3.one);
            tween.method = UITweener.Method.Linear;
            yield return new WaitForSeconds(0.2f);

            if (isLocked)
            {
                var popup = TooltipPopup.Show(TextResource.GetString("bonusLevel.lockedPopup.title"), TextResource.GetString("bonusLevel.lockedPopup.text"));

                // This polls every 0.25 s until the tooltip object is deactivated, which keeps the
                // button blocked while the popup is up.
                while (popup.gameObject.activeSelf)
                {
                    yield return new WaitForSeconds(0.25f);
                }

                isShowingLocked = false;
                yield break;
            }

            // The background of the World on this button's root is stored in LevelData.bgToInherit
            // before the main menu handles the click.
            LevelData.bgToInherit = transform.root.GetComponent<World>().background;

            var mainMenu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
            mainMenu.LevelButtonClick(this);

            isShowingLocked = false;
        }

        public int Stars
        {
            // The value is read from LevelService on every access and is never cached.
            get{ return LevelService.NumberOfStars(LevelIndex); }
        }

        /// <summary>
        /// Switches the visuals to unlocked and starts a tutorial through TutorialManager. It does
        /// not change isLocked.
        /// </summary>
        private void OnStarCounterFull()
        {
            UnlockedGameObject.SetActive(true);
            LockedGameObject.SetActive(false);

            TutorialManager.Instance.RunTutorial(TutorialInvokeTypes.First_time_dream_machine_manual);
        }

        public bool CountStars
        {
            get
            {
                // This is fixed at false for this button type.
                return false;
            }
        }

        public void RunMeteorEffect()
        {
            MeteorImpact.GetComponent<ParticleSystem>().Play();
        }
    }
}
