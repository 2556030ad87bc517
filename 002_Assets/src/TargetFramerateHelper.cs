/*
 * Sets the frame-rate target from the loaded scene name. Vsync is turned off and the target set to
 * 40 for the game, locker room, shop and level base scenes, 50 with vsync for world, and 20 for
 * any other scene.
 */
using UnityEngine;

public class TargetFramerateHelper {
    public static void DetermineCurrentFramerate() {
        QualitySettings.vSyncCount = 0;
        switch (Application.loadedLevelName) {
            case "game_scene":
                Application.targetFrameRate = 40;
                break;
            case "world":
                QualitySettings.vSyncCount = 1;
                Application.targetFrameRate = 50;
                break;
            case "locker_room":
                Application.targetFrameRate = 40;
                break;
            case "shop":
                Application.targetFrameRate = 40;
                break;
            case "level_base":
                Application.targetFrameRate = 40;
                break;
            default:
                Application.targetFrameRate = 20;
                break;
        }
    }
}
