/*
 * On start, fills the two objective slots of the level-complete popup from the current level's map
 * settings, using the "LevelDone" context; closing only deactivates the popup.
 */
using UnityEngine;

public class LevelDoneGUI : SweetMonoBehaviour 
{
    public GameObject ObjectiveOne;
    public GameObject ObjectiveTwo;

    private ObjectiveDisplayer objectiveDisplayer;
    
    private void Start()
    {
        objectiveDisplayer = new ObjectiveDisplayer(ObjectiveOne,ObjectiveTwo);
        
        int currentLevel = LevelData.MainHUD.currentLevelIndex;
        MapSettings map = MapSettingsManager.Instance.GetLevelSettings(currentLevel);
        objectiveDisplayer.DisplayObjectiveLabels(map, "LevelDone");
    }

    public void ClosePopup()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
