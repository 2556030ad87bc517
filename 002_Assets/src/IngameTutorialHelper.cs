/*
 * Adds temporary tutorial highlights to pegs in the scene and pulses the score display. Each
 * Highlight method finds the objects tagged Peg and picks those of its kind: required pegs,
 * non-required grenade pegs, rubber pegs, or the combo children of normal pegs. It clones the
 * TutorialHighlight prefab at each match, parents the clone to it and records the clone in a list.
 * Setting the static interruptTutorial flag makes the next Update destroy the recorded highlights,
 * wind down the score pulse and clear the flag. ScoreScale adds or reuses a TweenScale on the
 * tagged score anchor and schedules its removal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IngameTutorialHelper : SweetMonoBehaviour
{
    GameObject scoreAnchor;
    /// <summary>
    /// Static, so other code can request teardown without holding a reference; Update consumes the
    /// flag and resets it.
    /// </summary>
    public static bool interruptTutorial = false;

    private float timer = 0;
    private TweenScale scaleScript;

    /// <summary>
    /// Each Highlight call replaces this list, so DestroyGo only reaches the highlights made by the
    /// latest call.
    /// </summary>
    private List<GameObject> gameObjectsList = new List<GameObject>();

    void Awake() {
        // ScoreScale depends on an object tagged ScoreAnchor existing when this component wakes.
        scoreAnchor = GameObject.FindGameObjectWithTag("ScoreAnchor");
    }

    public void HighlightBluePegs(float size) {
        gameObjectsList = new List<GameObject>();
        GameObject tutorialHighlight = GameLibrary.GetObject("TutorialHighlight");
        GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");

        // Because the check below returns rather than skipping, a single already-marked peg stops
        // the whole loop and leaves the pegs after it unhighlighted.
        foreach (GameObject peg in pegs) {
            // Make sure they can only be tutorial clonked once
            if (peg.transform.FindChild("TutorialHighlightLooping(Clone)"))
                return;
            IPeg scriptRef = (IPeg)peg.GetComponent(typeof(IPeg));
            // Only required pegs that are not already scheduled for removal are highlighted.
            if (scriptRef != null && scriptRef.IsRequired() && !scriptRef.ScheduledForKill()) {
                // The tweens are set on the prefab itself before cloning, so each copy inherits
                // them: group 0 tweens grow to size, and the others start from size.
                TweenScale[] ts = tutorialHighlight.GetComponents<TweenScale>();

                foreach (TweenScale t in ts) {
                    if (t.tweenGroup == 0)
                        t.to = new Vector3(size, size, size);
                    else
                        t.from = new Vector3(size, size, size);
                }

                Transform pegTransform = peg.transform;

				GameObject go = (GameObject)Instantiate(tutorialHighlight, pegTransform.position, Quaternion.identity);
				go.transform.parent = pegTransform;
				gameObjectsList.Add(go);
			}
		}
		return;
	}

    public void HighlightPinkPegs() {
		gameObjectsList = new List<GameObject>();
		GameObject tutorialHighlight = GameLibrary.GetObject("TutorialHighlight");
		GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");
		foreach (GameObject peg in pegs) {
			IPeg scriptRef = (IPeg)peg.GetComponent(typeof(IPeg));
			// Only grenade pegs that are not required are highlighted.
			if (scriptRef == null || scriptRef.IsRequired() || scriptRef.GetPegType() != PegType.GRENADE)
				continue;

			// Sets the prefab tween's end scale to 1, so these highlights use unit scale whatever
			// size an earlier HighlightBluePegs call left on it.
			tutorialHighlight.GetComponent<TweenScale>().to = Vector3.one;

			Transform pegTransform = peg.transform;

			GameObject go = (GameObject)Instantiate(tutorialHighlight, pegTransform.position, Quaternion.identity);
			go.transform.parent = pegTransform;
			gameObjectsList.Add(go);
		}
	}

	/// <summary>
	/// Destroys the recorded highlights; the list keeps the destroyed entries until the next
	/// Highlight call replaces it.
	/// </summary>
	void DestroyGo() {
		foreach (GameObject go in gameObjectsList) {
			Destroy(go);
		}
	}

	void Update() {
		if (interruptTutorial) {
		    DestroyGo();

		    if (scaleScript != null) {
                // Switching to Once stops the ping-pong from repeating, and the component is
                // removed half a second later.
                scaleScript.style = UITweener.Style.Once;
                Destroy(scaleScript, 0.5f);
		    }

		    interruptTutorial = false;
		}
	}

	public void ScoreScale() {
		// The pulse only starts while the game is in the RUNNING state.
		if (GameStateContainer.currentState == GameState.RUNNING) {
            scaleScript = scoreAnchor.gameObject.GetComponent<TweenScale>();
            if (scaleScript == null)
                scaleScript = scoreAnchor.gameObject.AddComponent<TweenScale>();

			scaleScript.duration = 0.6f;
			scaleScript.style = UITweener.Style.PingPong;
			scaleScript.to = new Vector3(1.25f, 1.25f, 1.25f);
		    StartCoroutine(DestroyScaleScript(scaleScript));
		}
	}

	/// <summary>
	/// Ends the pulse after 2 seconds: Once stops the repeat, and the component is removed one
	/// second later.
	/// </summary>
	IEnumerator DestroyScaleScript(TweenScale scaleScript) {
		yield return new WaitForSeconds(2f);
		scaleScript.style = UITweener.Style.Once;
		Destroy(scaleScript, 1f);
	}

	public void HighlightRubberPegs() {
		gameObjectsList = new List<GameObject>();
		GameObject tutorialHighlight = GameLibrary.GetObject("TutorialHighlight");
		GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");
		foreach (GameObject peg in pegs) {
			RubberPeg scriptRef = peg.GetComponent<RubberPeg>();
			if (scriptRef == null || scriptRef.ScheduledForKill())
				continue;

			Transform pegTransform = peg.transform;
			GameObject go = (GameObject)Instantiate (tutorialHighlight, pegTransform.position, Quaternion.identity);
			go.transform.parent = pegTransform;
			gameObjectsList.Add (go);
		}
	}

    public void HighlightComboPegs() {
        gameObjectsList = new List<GameObject>();
		GameObject tutorialHighlight = GameLibrary.GetObject("TutorialHighlight");
		GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");
        foreach(GameObject peg in pegs) {
            // Highlights go on each child whose name contains ComboPeg and are parented to that
            // child, not to the peg.
            if (peg.GetComponent<NormalPeg>() && peg.GetComponent<NormalPeg>().IsCombo()) {
                foreach (Transform child in peg.transform) {
                    if (child.name.Contains("ComboPeg")) {
                        tutorialHighlight.GetComponent<TweenScale>().to = Vector3.one;

                        Transform childTransform = child.transform;

                        GameObject go = (GameObject)Instantiate(tutorialHighlight, childTransform.position, Quaternion.identity);
                        go.transform.parent = childTransform;
                        gameObjectsList.Add(go);
                    }
                }
            }
        }
    }




}
