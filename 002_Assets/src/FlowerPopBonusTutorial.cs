/*
 * Runs a flower-pop bonus tutorial panel and a one-time star step that fires when the score first
 * reaches the two-star target. Update polls the score every frame, and hasShownTutorial limits the
 * star step to a single run, which shows a dialogue and lights the moves counter's glow.
 * StartTutorial shows the panel and starts a one-second coroutine, and CloseTutorial is ignored
 * until it finishes.
 */
using System.Collections;
using UnityEngine;

public class FlowerPopBonusTutorial : SweetMonoBehaviour {
    public UnityEngine.GameObject Tutorial;
    private DialogueBox tut;
    private bool ableToClose;
    private bool hasShownTutorial;
    private MovesContainer movesContainer;
    private UISprite movesContainerGlow;

    private void Start() {
        this.Tutorial.SetActive(false);
        this.movesContainer = UnityEngine.Object.FindObjectOfType<MovesContainer>();
    }

    private void Update() {
        if (!this.hasShownTutorial && LevelData.MainHUD.currentScore >= LevelData.MainHUD.targetScore2Stars) {
            this.ShowStarTutorial();
        }
    }

    private void ShowStarTutorial() {
        DialogueBox.ShowDialogue(TutorialInvokeTypes.Fourth_time_flower_pop_introduktion, 0.3f);
        // Picks the glow by child sprite name; if several are named "Glow", each is lit and the
        // last one found is kept for CloseStarTutorial.
        UISprite[] componentsInChildren = this.movesContainer.GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in componentsInChildren) {
            if (sprite.name == "Glow") {
                this.movesContainerGlow = sprite;
                sprite.color = new UnityEngine.Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
            }
        }
        this.hasShownTutorial = true;
    }

    /// <summary>
    /// Fades the glow back to zero alpha; it needs ShowStarTutorial to have run first so
    /// movesContainerGlow is set.
    /// </summary>
    public void CloseStarTutorial() {
        this.movesContainerGlow.color = new UnityEngine.Color(this.movesContainerGlow.color.r, this.movesContainerGlow.color.g, this.movesContainerGlow.color.b, 0f);
    }

    /// <summary>
    /// Close requests in the first second after StartTutorial are ignored.
    /// </summary>
    private IEnumerator EnableCloseAfterDelay() {
        yield return new UnityEngine.WaitForSeconds(1f);
        this.ableToClose = true;
        yield break;
    }

    public void StartTutorial() {
        this.tut = UnityEngine.Object.FindObjectOfType<DialogueBox>();
        if (this.tut != null) {
            this.tut.BGAlphaLayer.SetActive(false);
        }
        this.Tutorial.SetActive(true);
        base.StartCoroutine(this.EnableCloseAfterDelay());
    }

    public void CloseTutorial() {
        if (!this.ableToClose) {
            return;
        }
        this.Tutorial.SetActive(false);
    }
}
