/*
 * Runs the level-complete popup: plays winner music, names the level, works out the stars, starts
 * the score counter and flower dust, reports metrics and opens the highscore list beside it. Open
 * pushes a NavigatePopup onto History, and Close records whether the next level should start
 * automatically before popping it. ClosePopup either passes the stored Nemesis to the
 * friend-beaten popup or fades out and loads the world scene. The avatar is created under the
 * anchor, either early through PreloadAvatar or in Start.
 */
using System.Collections;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.Flowerpop.GUI.IngamePopups;
using JetBrains.Annotations;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// OpenPopup fetches the score counter and the dust depositor with GetComponent, so both must be on
/// this same object.
/// </summary>
[RequireComponent(typeof(global::Assets.Cysavan.Flowerpop.GUI.IngamePopups.LevelComplete.LevelCompleteScoreCounter), typeof(global::Assets.Cysavan.Flowerpop.GUI.IngamePopups.FlowerDustDepositor))]
    public class LevelCompletePopup : SweetMonoBehaviour, IPopup
    {
        public GameObject AvatarSystem;
        public TextMesh LevelName;
        public TextMesh ButtonTextMesh;
        public UIAnchor anchor;

        /// <summary>
        /// Created once by PreloadAvatar; null means it has not been created yet.
        /// </summary>
        GameObject avatarGameObject;
        Avatar avatarSystem;
#pragma warning disable 0649
        public HighscorePopup highscorePopup;
#pragma warning restore 0649
        Nemesis nemesis;
        Animator owlAnimator;
        public FriendBeatenPopup friendBeaten;

        AudioSource winnerMusic;
        /// <summary>
        /// Set when leaving without the friend-beaten popup; Update then fades the winner music.
        /// </summary>
        bool fadeOutWinner = false;

        /// <summary>
        /// Makes Close run only once, and lets ClosePopup tell whether Close came first.
        /// </summary>
        bool hasClosed = false;

        /// <summary>
        /// Only call this method if instant display of the popup is required
        /// </summary>
        [UsedImplicitly]
        public void PreloadAvatar()
        {
            if (avatarGameObject != null)
            {
                // do not preload twice
                return;
            }
            
            // Placed at x -2990 first; the position coroutine moves it to x -299 after the
            // animation is set up.
            avatarGameObject = (GameObject)Instantiate(AvatarSystem);
            avatarGameObject.transform.parent = anchor.transform;
            avatarGameObject.transform.localPosition = new Vector3(-2990, -528, -200);
            avatarGameObject.transform.rotation = Quaternion.Euler(0, 180, 0);
            avatarSystem = avatarGameObject.GetComponent<Avatar>();
            avatarSystem.allowSpin = false;
            avatarSystem.gameObject.layer = anchor.gameObject.layer;
        }

        public void Start()
        {
            if(avatarGameObject == null)
            {
                PreloadAvatar();
            }
            Invoke("PositionAvatar", 0.01f); // this is needed to avoid showing avatars defaults in front hat for a few frames (ugly)
            owlAnimator = GetComponentInChildren<Animator>();
            // Requires an Animator somewhere under this object.
            owlAnimator.SetBool("HappyLoop", true);
        }

        IEnumerator position()
        {
            yield return new WaitForSeconds(0.01f);
            avatarGameObject.transform.localPosition = new Vector3(-299, -528, -200);
        }
        /// <summary>
        /// Runs 0.01 seconds after Start through Invoke by name; starts the happy loop, halves the
        /// avatar's scale, then moves it into place after another 0.01 seconds.
        /// </summary>
        private void PositionAvatar()
        {
            avatarSystem.SetupAnimators();
            avatarSystem.SetAnimation("HappyLoop", false, true);
            avatarSystem.Rescale(0.5f);
            StartCoroutine(position());
        }

        public void Open()
        {
            var navigatePopup = new NavigatePopup(this);
            History.Instance.PushHistory(navigatePopup);
        }

        public void OpenPopup()
        {
            winnerMusic = AudioManager.Instance.PlaySoundPersistent("Winner Music");
            int score = LevelData.MainHUD.currentScore;
            var levelSettings = MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex);
            NGUITools.SetActive(gameObject, true);
            if (LevelData.MainHUD.currentLevelIndex < 0)
            {
                LevelName.text = "bonus level";
            }
            else
            {
                LevelName.text = "level " + LevelData.MainHUD.currentLevelIndex;
            }
            // Shows "next level" when the finished level is the stored current level or the one
            // after it; replaying an older level shows "continue".
            if(LevelData.MainHUD.currentLevelIndex == UserPrefs.GetInt("CurrentLevel", 0)
               || LevelData.MainHUD.currentLevelIndex == UserPrefs.GetInt("CurrentLevel", 0) + 1)
            {
                ButtonTextMesh.text = "next level";
            }
            else
            {
                ButtonTextMesh.text = "continue";
            }


            // Stars are the highest threshold reached; with thresholds 1000, 2000 and 3000, a
            // score of 2500 gives 2 and a score under 1000 gives 0.
            int stars = 0;
            if (score >= levelSettings.StarScore.FirstStar) stars = 1;
            if (score >= levelSettings.StarScore.SecondStar) stars = 2;
            if (score >= levelSettings.StarScore.ThirdStar) stars = 3;

            WorldAction.JustWonStars = stars;

            GetComponent<global::Assets.Cysavan.Flowerpop.GUI.IngamePopups.LevelComplete.LevelCompleteScoreCounter>().Init();

            GetComponent<FlowerDustDepositor>().Init();

            // Compares the score with the stored highscore and the level's friend highscores;
            // ClosePopup later reads DidBeatFriend from it.
            nemesis = Nemesis.Create(score, LevelService.Highscore(LevelData.MainHUD.currentLevelIndex), LevelService.GetHighscoresByLevel(LevelData.MainHUD.currentLevelIndex));
            
            GameCenterLeaderboardManager.UpdateLevelComplete();
            GameCenterLeaderboardManager.UpdateDust(FlowerDustManager.Instance.CurrentDust);

            // Play time since the level started, cut to whole seconds by the int cast.
            var timeSpan = System.DateTime.Now - LevelData.MainHUD.StartTime;
            MetricsManager.ProgressionLevelComplete(LevelData.MainHUD.currentLevelIndex, 
                LevelData.AttemptCount, stars, 
                LevelData.MainHUD.OutOfMovesCount, 
                (int) timeSpan.TotalSeconds,
                FlowerDustManager.Instance.CurrentDust,
                LevelData.MainHUD.ShotsLeftAtEnd);
            OpenHighscore();
        }

        public void OpenHighscore()
        {
            LevelService.ClearLevelScoreOnCompletedLevel(LevelData.MainHUD.currentLevelIndex);
            highscorePopup.OpenLevel(LevelData.MainHUD.currentLevelIndex);
        }
        private void Update()
        {
            // Lowers the volume by 1.5 per second, so a volume of 1 reaches 0 in about 0.67
            // seconds, and holds it at zero.
            if (winnerMusic != null)
            {
                if (fadeOutWinner && winnerMusic.volume > 0)
                {
                    winnerMusic.volume -= 1.5f * Time.deltaTime;
                    if (winnerMusic.volume < 0) winnerMusic.volume = 0;
                }
            }
        }

        public void Close(GameObject button)
        {
            if (hasClosed)
            {
                return;
            }

            hasClosed = true;

            // Automatic progress turns on only for the button named NextLvlBtn, so the scene
            // object's name must match exactly.
            WorldAction.ProgressAutomatic = button.name == "NextLvlBtn";
            History.Instance.PopHistory();
        }

        public void ClosePopup()
        {

            // Leaving without Close turns automatic progress off.
            if (!hasClosed)
            {
                WorldAction.ProgressAutomatic = false;
            }
            AdventureFrameworkGrandWizard.Instance.HasPlayedALevelThisSession = true;
            // True when the level after the stored current level belongs to a different world than
            // the current level, and the last played level is the current level.
            WorldAction.DidJustFinishLastLevelOnAWorld = WorldContainer.GetCORRECTWorldByLevelNumber(UserPrefs.GetInt("CurrentLevel")+1) != WorldContainer.GetCORRECTWorldByLevelNumber(UserPrefs.GetInt("CurrentLevel")) && UserPrefs.GetInt("LastPlayedLevel") == (UserPrefs.GetInt("CurrentLevel"));

            // A beaten friend swaps this popup and the highscore list for the friend-beaten popup;
            // otherwise the music fades and the world scene loads from here.
            if (nemesis.DidBeatFriend)
            {
                NGUITools.SetActive(gameObject, false);
                NGUITools.SetActive(highscorePopup.gameObject, false);
                NGUITools.SetActive(friendBeaten.gameObject, true);
                friendBeaten.Open(nemesis);
            }
            else
            {
                fadeOutWinner = true;
                FadeManager.FadeOut(0.7f);
                Application.LoadLevelAsync("world");
            }
        }
    }
