/*
 * In-level HUD controller. Once LevelData.MainHUD exists, FixedUpdate initializes from the level's
 * MapSettings, then refreshes the score label, fills the score bar, reveals star badges as
 * thresholds are crossed, and marks the objective when it is reached. The glow coroutines fade
 * backdrop sprites, and their flags make a second start exit at once while one is running.
 * SettingsOver and SettingsOut pause the game and later restore its state around the settings
 * panel.
 */
using System;
using System.Collections;
using Assets.Cysavan.AdventureFramework.TooltipPopup;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.GameModes;
using UnityEngine;

public class GUIController : SweetMonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it refers to the most recently started controller.
    /// </summary>
    public static GUIController CurrentGUI;

    public GameObject ThreeStars;
    public GameObject TwoStars;
    public GameObject OneStar;
    public GameObject OneStarMarker;
    public GameObject TwoStarMarker;
    public GameObject ThreeStarMarker;
    public UIFilledSprite scoreBar;
    public TextMesh scoreLabel;

    public GameObject flowerIcon;
    public GameObject acornIcon;
    public GameObject starIcon;
    public GameObject ClearAllIcon;
    public GameObject TargetScoreReachedIcon;
    public GameObject ObjectiveReachedIcon;

    public GameObject objectiveBackdrop;
    public UISprite scoreBackdropGlow;
    public UISprite objectiveBackdropGlow;
    public UISprite scoreReachedGlow;

    public Color FlowerGlowColor;
    public Color AcornGlowColor;
    public Color StarGlowColor;
    public Color ObjectiveSuccessGlow;

    /// <summary>
    /// The top of the bar is 120% of the third-star score, set in InitGUI.
    /// </summary>
    float maxBarScore = 0;

    float starScore3 = 0;
    float starScore2 = 0;
    float starScore1 = 0;

    bool isInitialized = false;

    MapSettings settings;

    bool objectiveReached = false;
    GameState lastGameState;

    /// <summary>
    /// Counts fixed steps so the score label is rewritten only every fifth call.
    /// </summary>
    int updateCount = 0;

    void Start()
    {
        CurrentGUI = this;
        ThreeStars.SetActive(false);
        TwoStars.SetActive(false);
        OneStar.SetActive(false);
    }

    public void QuitPressed()
    {
        // Exit metrics are recorded only when leaving from game_scene.
        if (Application.loadedLevelName == "game_scene")
        {
            var passedTimeSinceStart = DateTime.Now - LevelData.MainHUD.StartTime;
            MetricsManager.ProgressionLevelExit(LevelData.MainHUD.currentLevelIndex, LevelData.MainHUD.NumBalls, (int)passedTimeSinceStart.TotalSeconds);
        }

        FadeManager.FadeOut(0.7f);
        MusicManager.Instance.ToggleBonus(false);
        
        // Restores normal time and resets fixedDeltaTime to 0.02 s before loading the world scene.
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        Application.LoadLevelAsync("world");
    }

    public void SettingsOver()
    {
        if (LevelData.MainHUD == null) return;

        // A state that is already PAUSED is remembered as RUNNING, so closing settings resumes
        // play even if the game was paused when settings opened.
        lastGameState = GameStateContainer.currentState;

        if (lastGameState == GameState.PAUSED)
            lastGameState = GameState.RUNNING;

        GameStateContainer.currentState = GameState.PAUSED;
    }

    public void SettingsOut()
    {
        // This relies on SettingsOver having run first; otherwise lastGameState still holds the
        // enum's default value.
        if (LevelData.MainHUD == null) return;

        GameStateContainer.currentState = lastGameState;
    }

    void InitGUI()
    {
        isInitialized = true;
        // Runs on the first FixedUpdate where MainHUD exists, so currentLevelIndex must be set by
        // then.
        settings = MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex);

        starScore1 = settings.StarScore.FirstStar;
        starScore2 = settings.StarScore.SecondStar;
        starScore3 = settings.StarScore.ThirdStar;
        // Markers rise 200 × threshold / maxBarScore. For thresholds 1000/2000/3000, the max is
        // 3600, so the markers move about 55.6, 111.1 and 166.7 units.
        maxBarScore = settings.StarScore.ThirdStar * 1.2f;

        scoreBar.fillAmount = 0;

        var time = 0.55f;

        TweenPosition.Begin(OneStarMarker, time, OneStarMarker.transform.localPosition + new Vector3(0, 200.0f * (starScore1 / maxBarScore), 0));
        TweenPosition.Begin(TwoStarMarker, time, TwoStarMarker.transform.localPosition + new Vector3(0, 200.0f * (starScore2 / maxBarScore), 0));
        TweenPosition.Begin(ThreeStarMarker, time, ThreeStarMarker.transform.localPosition + new Vector3(0, 200.0f * (starScore3 / maxBarScore), 0));

        TweenPosition.Begin(OneStar, time, OneStar.transform.localPosition + new Vector3(0, 200.0f * (starScore1 / maxBarScore), 0));
        TweenPosition.Begin(TwoStars, time, TwoStars.transform.localPosition + new Vector3(0, 200.0f * (starScore2 / maxBarScore), 0));
        TweenPosition.Begin(ThreeStars, time, ThreeStars.transform.localPosition + new Vector3(0, 200.0f * (starScore3 / maxBarScore), 0));

        // Flower, Star, ClearAll and Acorn each show exactly their own icon, and None shows none.
        // Star uses StarGlowColor, while Flower, ClearAll and Acorn use FlowerGlowColor.
        switch (settings.Objective.ObjectiveIcon)
        {
            case IconType.None:
                acornIcon.SetActive(false);
                flowerIcon.SetActive(false);
                starIcon.SetActive(false);
                ClearAllIcon.SetActive(false);
                break;

            case IconType.Flower:
                acornIcon.SetActive(false);
                flowerIcon.SetActive(true);
                starIcon.SetActive(false);
                ClearAllIcon.SetActive(false);

                objectiveBackdropGlow.color = FlowerGlowColor;
                break;

            case IconType.Star:
                acornIcon.SetActive(false);
                flowerIcon.SetActive(false);
                starIcon.SetActive(true);
                ClearAllIcon.SetActive(false);

                objectiveBackdropGlow.color = StarGlowColor;
                break;

            case IconType.ClearAll:
                acornIcon.SetActive(false);
                flowerIcon.SetActive(false);
                starIcon.SetActive(false);
                ClearAllIcon.SetActive(true);

                objectiveBackdropGlow.color = FlowerGlowColor;
                break;

            case IconType.Acorn:
                acornIcon.SetActive(true);
                flowerIcon.SetActive(false);
                starIcon.SetActive(false);
                ClearAllIcon.SetActive(false);

                objectiveBackdropGlow.color = FlowerGlowColor;
                break;
        }
        // All three glow sprites start fully transparent.
        scoreBackdropGlow.alpha = 0f;
        objectiveBackdropGlow.alpha = 0f;
        scoreReachedGlow.alpha = 0f;
    }

    bool scoreIsGlowing = false;
    bool objectiveIsGlowing = false;
    bool scoreReached = false;

    void FixedUpdate()
    {
        if (LevelData.MainHUD == null) return;

        if (!isInitialized)
        {
            InitGUI();
        }

        updateCount++;

        // The label is rewritten every fifth call, and the counter is reset each time.
        if (updateCount % 5 == 0)
        {
            scoreLabel.text = LevelData.MainHUD.currentScore.ToString();
            updateCount = 0;
        }

        // Mathf.Lerp clamps the 1.5 factor to 1, so the bar jumps straight to currentScore /
        // maxBarScore, clamped to 0..1.
        scoreBar.fillAmount = Mathf.Lerp(scoreBar.fillAmount, Mathf.Clamp(LevelData.MainHUD.currentScore / maxBarScore, 0f, 1f), 1.5f);
        
        // Each badge is shown once, the first time its threshold is met, with a single sound. The
        // first star also shows the target-reached icon and sets that glow's color.
        if (LevelData.MainHUD.currentScore >= starScore1)
        {
            if (!OneStar.activeSelf)
            {
                OneStar.SetActive(true);
                AudioManager.Instance.PlaySoundPersistent("Combo Hit");
                TargetScoreReachedIcon.SetActive(true);
                scoreReachedGlow.color = ObjectiveSuccessGlow;
            }
        }

        if (LevelData.MainHUD.currentScore >= starScore2)
        {
            if (!TwoStars.activeSelf)
            {
                TwoStars.SetActive(true);
                AudioManager.Instance.PlaySoundPersistent("Combo Hit");
            }
        }

        if (LevelData.MainHUD.currentScore >= starScore3)
        {
            if (!ThreeStars.activeSelf)
            {
                ThreeStars.SetActive(true);
                AudioManager.Instance.PlaySoundPersistent("Combo Hit");
            }
        }

        // After the objective is reached, or while the game is paused, the objective check is
        // skipped.
        if (objectiveReached || GameStateContainer.currentState == GameState.PAUSED)
            return;

        // The objective counts only once MainHUD reports its pegs are initialized.
        if (settings.Objective.IsObjectiveReached && LevelData.MainHUD.PegsAreInit)
        {
            SetObjectiveToSuccess();
        }
    }

    void SetObjectiveToSuccess()
    {
        // objectiveIsGlowing is set here and not cleared, so later ObjectiveGlow calls exit at
        // once and the glow stays at full alpha.
        objectiveReached = true;
        ObjectiveReachedIcon.SetActive(true);

        objectiveIsGlowing = true;
        objectiveBackdropGlow.color = ObjectiveSuccessGlow;
        objectiveBackdropGlow.alpha = 1f;
    }


    /// <summary>
    /// The glow rises over about 0.1 s (10 per second) and falls back the same way. The caller must
    /// run this with StartCoroutine.
    /// </summary>
    public IEnumerator ScoreGlow()
    {
        if (scoreIsGlowing)
            yield break;
        scoreIsGlowing = true;

        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 10;
            yield return null;
            scoreBackdropGlow.alpha = Mathf.Lerp(0f, 1f, t);

        }
        while (t > 0f)
        {
            t -= Time.deltaTime * 10;
            yield return null;
            scoreBackdropGlow.alpha = Mathf.Lerp(0f, 1f, t);
        }
        scoreIsGlowing = false;
    }
    public IEnumerator ObjectiveGlow()
    {
        if (objectiveIsGlowing)
            yield break;
        objectiveIsGlowing = true;

        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 5;
            yield return null;
            objectiveBackdropGlow.alpha = Mathf.Lerp(0f, 1f, t);

        }
        // Once the objective is reached, the glow stays at full and objectiveIsGlowing stays set.
        if (objectiveReached)
            yield break;

        while (t > 0f)
        {
            t -= Time.deltaTime * 5;
            yield return null;
            objectiveBackdropGlow.alpha = Mathf.Lerp(0f, 1f, t);
        }

        objectiveIsGlowing = false;
    }
    public IEnumerator ScoreReached()
    {
        if (scoreReached)
            yield break;
        scoreReached = true;

        var t = 0f;
        while (t < 1f)
        {
            // Fades in over about 2.9 s (1 / 0.35) and stays at full. scoreReached is never reset,
            // so this runs once per controller.
            t += Time.deltaTime * 0.35f;
            yield return null;
            scoreReachedGlow.alpha = t;
        }
    }
}
