/*
 * Shows the level objective popup with an animated avatar at level start, then closes it on a tap
 * or after a timeout. Start launches timed steps. After one second, ActivatePopup switches the
 * game to TUTORIAL_RUNNING, shows the popup, plays its opening tween, starts the countdown and
 * allows closing. Also after one second, SetObjectiveText fills the second text frame, and a
 * delayed PositionAvatar animates the avatar. Closing plays the closing tween, destroys the avatar
 * with a particle burst, hides the objective and finally deactivates this object, setting the
 * state back to RUNNING unless preventGameStateChange is set.
 */
using UnityEngine;
using System.Collections;

public class LevelHelpPopup : SweetMonoBehaviour
{
    public static bool IsActive = false;
    public TextMesh[] TextFrames;
    public GameObject ObjectivePopup;
    public UIAnchor anchor;
    public GameObject AvatarSystem;
    public GameObject DeathParticle;

    private GameObject avatarGameObject;
    private Avatar avatarSystem;
    private TweenScale closingTween;
    private TweenScale openingTween;

    /// <summary>
    /// Seconds the popup stays open before closing itself, counted only after any fade has
    /// finished.
    /// </summary>
    public float Timer = 2f;
    TweenScale[] tweenScales;

    private bool destroy;

    public bool preventGameStateChange = false;

    /// <summary>
    /// True only from activation until the first close starts, so taps before the popup appears and
    /// repeated taps while it closes are ignored.
    /// </summary>
    private bool canClose;

    public void Awake() {
        foreach (TextMesh frame in TextFrames)
            frame.gameObject.SetActive(false);

    }

    void Start() {
        StartCoroutine(ActivatePopup());
        PreloadAvatar();

        Invoke("PositionAvatar", 0.01f);

        StartCoroutine(SetObjectiveText());
        // Only the second frame is made visible after Awake hid them all; its text arrives a
        // second later from SetObjectiveText.
        TextFrames[1].gameObject.SetActive(true);
    }

    private IEnumerator SetObjectiveText() {
        yield return new WaitForSeconds(1f);
        MapSettings s = MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex);
        string objectiveText = s.Objective.OwlObjectiveText(s);

        TextFrames[1].text = objectiveText;
    }

    public void PreloadAvatar() {
        if (avatarGameObject != null)
            return;

        avatarGameObject = (GameObject)Instantiate(AvatarSystem);
        avatarGameObject.transform.parent = anchor.transform;
        // The avatar starts far off to the side; position() later moves it to the anchor's origin
        // and turns it by -20 degrees.
        avatarGameObject.transform.localPosition = new Vector3(-3990, -528, -200);
        avatarGameObject.transform.rotation = UnityEngine.Quaternion.Euler(0, 180, 0);

        avatarSystem = avatarGameObject.GetComponent<Avatar>();
        avatarSystem.allowSpin = false;
        avatarSystem.gameObject.layer = LayerMask.NameToLayer("GUI");

    }

    IEnumerator position() {
        yield return new WaitForSeconds(0.01f);
        avatarGameObject.transform.localPosition = new Vector3(0, 0, 0);
        avatarGameObject.transform.Rotate(Vector3.up, -20);
    }

    void PositionAvatar() {
        avatarSystem.SetupAnimators();
        RandomizeAvatarAnimation();
        avatarSystem.Rescale(0.9f);
        StartCoroutine(position());
    }

    public void RandomizeAvatarAnimation() {
        string[] anim = { "Excited", "Happy", "Idle1", "Idle2" };
        // The integer Random.Range excludes its upper bound, so each of the four animations can be
        // picked.
        int randomAnim = Random.Range(0, anim.Length);

        avatarSystem.SetAnimation(anim[randomAnim], false, true);
    }


    /// <summary>
    /// Waits up to 2 seconds of frame time or until a Fire1 press, whichever comes first, after
    /// marking IsActive.
    /// </summary>
    IEnumerator ShowBubble(string txt) {
        IsActive = true;
        for (float t = 0f; t < 2f;) {
            t += Time.deltaTime;
            if (Input.GetButtonDown("Fire1")) {
                yield break;
            }
            yield return null;
        }
        yield break;
    }

    public bool IsShowing {
        get;
        set;
    }

    void Update() {
        // A close coroutine is started on every frame this condition holds, and destroy stays
        // true, but ClosePopupAndAvatar returns at once unless canClose is set, so only the first
        // one proceeds.
        if (Input.GetButtonDown("Fire1") || destroy) {
            StartCoroutine(ClosePopupAndAvatar());
        }
    }


    public IEnumerator ClosePopupAndAvatar() {
        if (!canClose)
            yield break;

        // Cleared before the wait, so closes started during the 0.4 second tween are ignored.
        canClose = false;
        closingTween.enabled = true;

        yield return new WaitForSeconds(0.4f);

        StartCoroutine(DestroyAvatar());

        if (GameStateContainer.currentState == GameState.TUTORIAL_RUNNING && !preventGameStateChange)
            GameStateContainer.currentState = GameState.RUNNING;
    }

    IEnumerator Countdown() {
        // The timeout does not begin until screen fades in either direction have finished.
        while (FadeManager.IsFadingIn || FadeManager.IsFadingOut)
            yield return null;
        yield return new WaitForSeconds(Timer);
        destroy = true;
    }

    IEnumerator DestroyAvatar() {
        if (avatarGameObject != null) {
            Vector3 explotionPosition = avatarGameObject.transform.position + new Vector3(0, 0.2f, 0);
            // The particle burst is skipped for an avatar named null-avatar; the avatar is
            // destroyed either way.
            if (avatarGameObject.name != "null-avatar") {
                DeathParticle.transform.position = explotionPosition;
                DeathParticle.SetActive(true);
            }
            Destroy(avatarGameObject);
            yield return new WaitForSeconds(0.1f);

            // The state is only reset here when an avatar existed; hiding the objective and
            // deactivating still happen without one.
            if (!preventGameStateChange)
                GameStateContainer.currentState = GameState.RUNNING;
        }

        ObjectivePopup.SetActive(false);
        StartCoroutine(DestroyGameObject());
    }

    IEnumerator ActivatePopup() {
        yield return new WaitForSeconds(1f);

        GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
        ObjectivePopup.SetActive(true);
        IsShowing = true;

        FindTweens();

        openingTween.enabled = true;

        StartCoroutine(Countdown());
        canClose = true;
    }

    /// <summary>
    /// Tweens in group 1 become the closing tween and all others the opening tween; if several
    /// share a kind, the last one found wins. All start disabled, so neither plays until it is
    /// enabled.
    /// </summary>
    void FindTweens() {
        tweenScales = GetComponentsInChildren<TweenScale>();
        foreach (TweenScale tween in tweenScales) {
            if (tween.tweenGroup == 1)
                closingTween = tween;
            else
                openingTween = tween;

            tween.enabled = false;
        }
    }

    IEnumerator DestroyGameObject() {
        yield return new WaitForSeconds(1f);
        IsShowing = false;
        gameObject.SetActive(false);
    }
}
