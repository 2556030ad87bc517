/*
 * Animates the level-complete score readout. Init looks up the child text meshes and star sprites,
 * reads the level's score, stored best and star thresholds, then turns on per-frame tallying. Each
 * Update then counts the shown score up from zero over TallyTimeInSeconds and reveals earned stars
 * one at a time at evenly spaced points of that run. When the run ends, the final score is shown
 * with either the best score or the new-highscore marker. Update does nothing until Init has run,
 * since isTallying starts false.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Extensions;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI.IngamePopups.LevelComplete {
    public class LevelCompleteScoreCounter : SweetMonoBehaviour {
        /// <summary>
        /// Length of the whole count-up in seconds; larger values make tallyAccTime advance more
        /// slowly per frame.
        /// </summary>
        public float TallyTimeInSeconds = 5.0f;

        private bool isTallying = false;
        private GameObject newHighscoreText;
        private TextMesh currentScoreText;
        private TextMesh bestScoreText;

        private int bestScore;
        private int currentScore;
        /// <summary>
        /// Normalised progress rather than seconds: it runs from 0 upward, and 1 or more means the
        /// tally is finished.
        /// </summary>
        private double tallyAccTime = 0;
        private MapSettings settings;
        private bool newHighscore;

        /// <summary>
        /// Stars come out in the order star1, star2, star3, paired one-to-one with the entries of
        /// revealTimings.
        /// </summary>
        private Queue<UISprite> starsToReveal;
        private Queue<float> revealTimings;

        public void Init() {
            FindComponents();
            SetupStartState();
        }

        private void FindComponents() {
            starsToReveal = new Queue<UISprite>(new[] { "star1", "star2", "star3" }.Select(star => gameObject.FindChildByName(star).GetComponent<UISprite>()));
            newHighscoreText = gameObject.FindChildByName("NewHighscore");
            currentScoreText = gameObject.FindChildByName("ScoreText").GetComponent<TextMesh>();
            bestScoreText = gameObject.FindChildByName("BestScore").GetComponent<TextMesh>();
        }

        private void SetupStartState() {
            NGUITools.SetActive(newHighscoreText, false);
            NGUITools.SetActive(bestScoreText.gameObject, false);

            bestScore = LevelService.Highscore(LevelData.MainHUD.currentLevelIndex);
            currentScore = LevelData.MainHUD.currentScore;
            settings = MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex);
            // A score equal to the stored best also counts as a new highscore.
            newHighscore = currentScore >= bestScore;

            currentScoreText.text = TextResource.GetStringFormat("levelComplete.scoreCounter.currentScore", 0);

            // Each later threshold check overrides the earlier one, so numStars is set by the last
            // threshold the score meets.
            var numStars = 0;
            if (currentScore >= settings.StarScore.FirstStar)
                numStars = 1;

            if (currentScore >= settings.StarScore.SecondStar)
                numStars = 2;

            if (currentScore >= settings.StarScore.ThirdStar)
                numStars = 3;

            // Spaces the reveals evenly inside the tally: with 2 stars the timings are 1/3 and
            // 2/3, with 3 they are 1/4, 2/4 and 3/4, and with 0 stars the queue is empty and no
            // star appears.
            revealTimings = new Queue<float>(Enumerable.Range(1, numStars).Select(n => n * 1f / (numStars + 1)));

            isTallying = true;
        }

        public void Update() {
            if (isTallying)
                TallyScore();
        }

        private void TallyScore() {
            var isComplete = tallyAccTime >= 1;

            if (isComplete)
                EndTallying();
            else {
                // The displayed score is the final score scaled by progress, e.g. 900 points at
                // progress 0.5 displays 450.
                var tallyCurrentScore = Mathf.Round(currentScore * (float)tallyAccTime);
                currentScoreText.text = TextResource.GetStringFormat("levelComplete.scoreCounter.currentScore", tallyCurrentScore);
                // At most one star is revealed per frame, and the Any check keeps Peek from
                // throwing once every earned star is out.
                if (revealTimings.Any() && revealTimings.Peek() <= tallyAccTime)
                    RevealStar();
            }

            // Converts frame time into progress: with the default 5 seconds, a 0.02 s frame adds
            // 0.004.
            tallyAccTime += Time.deltaTime / TallyTimeInSeconds;
        }

        private void EndTallying() {
            currentScoreText.text = TextResource.GetStringFormat("levelComplete.scoreCounter.currentScore", currentScore);
            bestScoreText.text = TextResource.GetStringFormat("levelComplete.scoreCounter.bestScore", bestScore);

            // Exactly one of the best-score line and the new-highscore marker ends up visible.
            NGUITools.SetActive(bestScoreText.gameObject, !newHighscore);
            NGUITools.SetActive(newHighscoreText, newHighscore);

            isTallying = false;
        }

        /// <summary>
        /// Dequeues a timing and a star together, so both queues stay aligned.
        /// </summary>
        private void RevealStar() {
            revealTimings.Dequeue();
            var star = starsToReveal.Dequeue();
            NGUITools.SetActive(star.gameObject, true);
            AudioManager.Instance.PlaySoundPersistent("Combo Hit");
        }
    }
}
