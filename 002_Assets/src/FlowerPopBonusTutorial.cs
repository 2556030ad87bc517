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
        UISprite[] componentsInChildren = this.movesContainer.GetComponentsInChildren<UISprite>();
        foreach (UISprite ssprite in componentsInChildren) {
            if (ssprite.name == "Glow") {
                this.movesContainerGlow = ssprite;
                ssprite.color = new UnityEngine.Color(ssprite.color.r, ssprite.color.g, ssprite.color.b, 1f);
            }
        }
        this.hasShownTutorial = true;
    }

    public void CloseStarTutorial() {
        this.movesContainerGlow.color = new UnityEngine.Color(this.movesContainerGlow.color.r, this.movesContainerGlow.color.g, this.movesContainerGlow.color.b, 0f);
    }

    private IEnumerator test() {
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
        base.StartCoroutine(this.test());
    }

    public void CloseTutorial() {
        if (!this.ableToClose) {
            return;
        }
        this.Tutorial.SetActive(false);
    }
}
