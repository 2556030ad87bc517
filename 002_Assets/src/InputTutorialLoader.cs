/*
 * On Awake, instantiates tutorial prefabs from Resources. If the user's ABVariant is c, it loads
 * the Level_1 prefab. On levels 0 and 1 it loads the aim tutorial, and on level 3 under level
 * variant b it loads the flower pop bonus. The UI prefabs go under the parent of the GUI camera's
 * panel.
 */
using UnityEngine;

public class InputTutorialLoader : SweetMonoBehaviour
{
    void Awake()
    {

        if (AdventureFrameworkGrandWizard.Instance != null 
         && AdventureFrameworkGrandWizard.Instance.user != null)
        {
            if (AdventureFrameworkGrandWizard.Instance.user.ABVariant == "c")
            {
                Instantiate(Resources.Load("Tutorials/Level_1_Prefab"), transform.parent.transform.position, Quaternion.identity);
            }
        }

        // The stored preference is only a fallback; MainHUD's index wins whenever a HUD exists.
        int lvlIndex = UserPrefs.GetInt("CurrentLevel", 0);

        if (LevelData.MainHUD != null)
        {
            lvlIndex = LevelData.MainHUD.currentLevelIndex;
        }

        if (lvlIndex == 0 || lvlIndex == 1)
        {
            var parent = FindObjectOfType<GUIController>().GetComponentInChildren<Camera>().GetComponentInChildren<UIPanel>().transform;

            // The spawn position here does not matter: changing the parent keeps the world pose,
            // and then localScale and localPosition overwrite it.
            GameObject go = (GameObject)Instantiate(Resources.Load("Tutorials/AimTutorial"), Vector3.zero, parent.rotation);

            go.transform.parent = parent.parent;
            go.transform.localScale = Vector3.one * 2;
            go.transform.localPosition = new Vector3(-780, -380, 0);
        }

        // The level index resolved above is used here as well.
        if (lvlIndex == 3)
        {
            if (LevelData.ABLevelVariant == "b")
            {
                var parent = FindObjectOfType<GUIController>().GetComponentInChildren<Camera>().GetComponentInChildren<UIPanel>().transform;

                GameObject go = (GameObject)Instantiate(Resources.Load("Tutorials/FlowerPopBonus"), Vector3.zero, parent.rotation);

                go.transform.parent = parent.parent;
                go.transform.localScale = Vector3.one * 2;
                // These coordinates are local to the panel's parent, like the aim tutorial's.
                go.transform.localPosition = new Vector3(640, 5850, 0);
				go.transform.localRotation = new Quaternion(0, 180, 0, 0);
            }
        }
    }
}
