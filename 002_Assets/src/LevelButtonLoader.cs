/*
 * Creates the real button when the scene loads: Awake spawns a LevelButton prefab for non-negative
 * levelIndex or a BonusLevelButton prefab otherwise, parents it here and passes levelIndex through
 * ILevelButton.
 */
using UnityEngine;
using Assets.Cysavan.Extensions;

public class LevelButtonLoader : SweetMonoBehaviour {
    public int levelIndex;
    private ILevelButton levelButton;

    public ILevelButton LevelButton
    {
        get { return levelButton; }
    }

    void Awake()
    {
        GameObject levelButtonObject;
        if (levelIndex >= 0)
        {
            levelButtonObject = (GameObject)Instantiate(GameLibrary.GetObject("LevelButton"),
                                           transform.position, transform.rotation);
            
        }
        else
        {
            levelButtonObject = (GameObject)Instantiate(GameLibrary.GetObject("BonusLevelButton"),
                                           transform.position, transform.rotation);

        }
        levelButtonObject.transform.parent = transform;
        // Keeps only the sign of each local scale axis, so mirroring survives while the size
        // becomes 1; for example, (-0.5, 2, 1) becomes (-1, 1, 1).
        levelButtonObject.transform.localScale =
            new Vector3(levelButtonObject.transform.localScale.x < 0 ? -1 : 1, levelButtonObject.transform.localScale.y < 0 ? -1 : 1, 
                                  levelButtonObject.transform.localScale.z < 0 ? -1 : 1);
        levelButton = levelButtonObject.GetInterface<ILevelButton>();
        // If the prefab has no ILevelButton, LevelButton stays null and no index is assigned.
        if (levelButton == null)
        {
            return;
        }
        levelButton.LevelIndex = levelIndex;

    }

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(transform.position + new Vector3(0, -1.55f, 0.68f), 2.0f);
    }
}
