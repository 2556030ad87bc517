/*
 * Shows the remaining balls as squirrel objects and animates them. Reload swaps the idle tween for
 * a spring motion with a trail. Reloaded reverses that, refreshes which squirrels are visible and
 * tells the main cannon to reload.
 */
using UnityEngine;

public class MovesContainer : SweetMonoBehaviour {
    public GameObject[] Squirrels;
    public TweenPosition squirrelMovement;
    public SpringPosition squirrelReload;
    public TrailRenderer tail;

    public void Reload() {
        // Reload does nothing once the level is won or in win bonus mode.
        if(GameStateContainer.currentState == GameState.WIN || 
            GameStateContainer.currentState == GameState.WIN_BONUS_MODE) {
            return;
        }
        tail.enabled = true;
        squirrelMovement.enabled = false;
        squirrelReload.enabled = true;
    }

    public void Reloaded() {
        tail.enabled = false;
        UpdateSquirrels();
        squirrelMovement.enabled = true;
        squirrelReload.enabled = false;
        LevelData.MainHUD.mainCannon.reloadSquirrel();
    }

    public void UpdateSquirrels() {
        for(int i = 0; i < Squirrels.Length; i++) {
            // Squirrel i shows when NumBalls minus 2 is at least i: with 3 balls squirrels 0 and 1
            // show, and with 1 ball none do.
            NGUITools.SetActive(Squirrels[i], LevelData.MainHUD.NumBalls - 2 >= i);
        }
    }
    
    public void HideAllSquirrels() {
        for(int i = 0; i < Squirrels.Length; i++) {
            NGUITools.SetActive(Squirrels[i], false);
        }
    }

    public void LevelCompleteHappy() {
        for(int i = 0; i < Squirrels.Length; i++) {
            //Inconsistent squirrel movement is cute!
            GameObject squirrel = Squirrels[i];
            Vector3 from = new Vector3(squirrel.transform.localPosition.x, 0f, squirrel.transform.localPosition.z);
            // Each squirrel bobs between y 0 and a random 0.4 to 0.6 above it, ping-ponging with
            // its own random duration of 0.15 to 0.25 seconds.
            TweenPosition tPosition = TweenPosition.Begin(squirrel, Random.Range(0.15f, 0.25f), from + (Vector3.up * Random.Range(0.4f, 0.6f)));
            tPosition.from = from;
            tPosition.method = UITweener.Method.Linear;
            tPosition.style = UITweener.Style.PingPong;
        }
    }
}
