/*
 * Drives the level-failed popup. It is opened through the navigation history, shows a hint and the
 * level's highscore, plays failure music and shows a sad avatar, then either restarts the level or
 * returns to the world scene. PreloadAvatar must run before Start's delayed PositionAvatar, which
 * uses the avatar it creates. TryAgain goes to the level popup when lives remain; otherwise it
 * goes to the no-lives screen, whose purchase callback then opens the level popup. ClosePopup
 * loads the world scene only once per instance.
 */
using Assets.Cysavan.Flowerpop.Shop;

using UnityEngine;
using TextResource = Assets.Cysavan.AdventureFramework.i18n.TextResource;

public class LevelFailedPopup : SweetMonoBehaviour, IPopup {
    public HighscorePopup highscorePopup;
    public GameObject AvatarSystem;
    public UIAnchor anchor;
    public LevelPopup levelPopup;

    public NoLivesGUI noLives;


    public TextMesh HintText;

    private GameObject avatarGameObject;
    private Avatar avatarSystem;
    private bool isClosed;

    /// <summary>
    /// Creates the avatar under the anchor on the anchor's layer, with spinning disabled and a 180
    /// degree turn about the vertical axis.
    /// </summary>
    public void PreloadAvatar() {
        avatarGameObject = (GameObject)Instantiate(AvatarSystem);
        avatarSystem = avatarGameObject.GetComponent<Avatar>();

        avatarSystem.allowSpin = false;
        avatarSystem.gameObject.layer = anchor.gameObject.layer;

        avatarGameObject.transform.parent = anchor.transform;
        avatarGameObject.transform.localPosition = new Vector3(-215, -525, -200);
        avatarGameObject.transform.rotation = Quaternion.Euler(0, 180, 0);
    }

    void Start() {
        // Positioning runs a hundredth of a second after Start and reads avatarSystem, so
        // PreloadAvatar must already have been called.
        Invoke("PositionAvatar", 0.01f);
    }

    void PositionAvatar() {
        avatarSystem.SetAnimation("SadLoop", false, true);
        avatarSystem.Rescale(0.35f);
        avatarSystem.SetRotation(17f);

        avatarGameObject.SetActive(true);
    }

    public void OpenPopup() {
        // Wraps the current hint at 20; an empty result falls back to the basic localized hint,
        // wrapped the same way.
        string hintText = Assets.Cysavan.Helpers.TextHelper.Wrap(HintPromptHandler.HintText, 20);
        if (hintText != string.Empty) {
            HintText.text = hintText;
        } else {
            HintText.text = Assets.Cysavan.Helpers.TextHelper.Wrap(TextResource.GetString("levelFaildPopup.hintText.basic"), 20);
        }

        AudioManager.Instance.PlaySoundPersistent("Loser Music");
        NGUITools.SetActive(gameObject, true);

        GameCenterLeaderboardManager.UpdateDust(FlowerDustManager.Instance.CurrentDust);

        highscorePopup.OpenLevel(LevelData.MainHUD.currentLevelIndex);

        GetComponent<Assets.Cysavan.Flowerpop.GUI.IngamePopups.FlowerDustDepositor>().Init();
    }

    /// <summary>
    /// Opening goes through the navigation history rather than showing the popup directly.
    /// </summary>
    public void Open() {
        var navigate = new NavigatePopup(this);
        History.Instance.PushHistory(navigate);
    }

    public void TryAgain() {
        NGUITools.SetActive(highscorePopup.gameObject, false);
        NGUITools.SetActive(gameObject, false);
        WorldAction.JustWonStars = 0;
        // Chooses the route by remaining lives: with none left, the level popup is reached only
        // through OnLifeBought.
        if (LifeManager.Instance.HasLives) {
            var action = new NavigateLevelPopup(levelPopup, MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex), LevelData.MainHUD.currentLevelIndex, true);
            History.Instance.PushHistory(action);
        } else {
            var action = new NavigateNoLives(noLives, OnLifeBought);
            History.Instance.PushHistory(action);
        }
    }

    /// <summary>
    /// Callback passed to the no-lives screen; it opens the same level popup that TryAgain opens
    /// when lives remain.
    /// </summary>
    private void OnLifeBought() {
        var action = new NavigateLevelPopup(levelPopup, MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex), LevelData.MainHUD.currentLevelIndex, true);
        History.Instance.PushHistory(action);
    }

    public void Close() {
        History.Instance.PopHistory(null);
    }

    public void ClosePopup() {
        // This guard makes every call after the first do nothing, so the world scene is loaded
        // only once.
        if (isClosed) return;
        isClosed = true;

        AdventureFrameworkGrandWizard.Instance.HasPlayedALevelThisSession = true;
        WorldAction.JustWonStars = 0;
        FadeManager.FadeOut(0.7f);
        Application.LoadLevelAsync("world");
    }
}
