/*
 * Pauses the game by opening a popup through the navigation history, either on the P key or when
 * the application is paused, and resumes on the next Fire1 release. OpenPopup saves the current
 * time scale and sets it to zero; ClosePopup restores the saved value.
 */
using UnityEngine;
using System.Collections;

public class PauseScreen : MonoBehaviour, IPopup
{
    public GameObject PausePopUp;
    public bool IsPaused { get; set; }
    /// <summary>
    /// Holds the time scale from before pausing, so resuming returns to that value rather than
    /// always to 1.
    /// </summary>
    private float oldTimeScale = 1f;

    private void Update() {
        if (Input.GetKeyDown(KeyCode.P)) {
            Open();
        }
        if (Input.GetButtonUp("Fire1") && IsPaused) {
            // Closing is deferred to the end of the frame in which Fire1 is released.
            StartCoroutine(UnPause());
        }
    }

    private IEnumerator UnPause() {
        yield return new WaitForEndOfFrame();
        Close();
    }

    public void OnApplicationPause(bool pause) {
        if (pause) {
            Open();
        }
    }

    public void Open() {
        // Returns early while paused, so the P key or an application pause cannot push a second
        // pause entry.
        if (IsPaused) {
            return;
        }
        var navigate = new NavigatePopup(this);
        History.Instance.PushHistory(navigate);
    }

    public void OpenPopup() {
        oldTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        IsPaused = true;
        PausePopUp.SetActive(true);
    }

    public void Close() {
        History.Instance.PopHistory(null);
    }

    public void ClosePopup() {
        Time.timeScale = oldTimeScale;
        IsPaused = false;
        PausePopUp.SetActive(false);
    }
}
