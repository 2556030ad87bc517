/*
 * Shows a popup announcing an unlocked booster. OpenPopup(boost) stores the booster and pushes a
 * NavigatePopup onto History. The parameterless OpenPopup then fills in the text and icon for the
 * stored booster, so that value must be set before it runs. ClosePopup resets the time scale to 1
 * and clears the global showing flag.
 */
using System.Collections.Generic;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Flowerpop.Enums.Extensions;
using Assets.Cysavan.Helpers;
using UnityEngine;

public class UnlockedBoosterPopup : SweetMonoBehaviour, IPopup
{
    public GameObject BoosterIconContainer;
    public TextMesh BoosterTitle;

    public TextMesh Title1;
    public TextMesh Title2;
    public TextMesh Description;

    private GameBoost boost;

    public void OpenPopup(GameBoost boost)
    {
        this.boost = boost;

        var history = new NavigatePopup(this);
        History.Instance.PushHistory(history);
    }

    /// <summary>
    /// Every object whose name equals the mesh name is activated, not only the first; if no name
    /// matches, none is activated.
    /// </summary>
    private void EnableCorrectBoosterMesh(string name, IEnumerable<GameObject> objects)
    {
        foreach (GameObject o in objects)
        {
            if (o.name == name)
            {
                o.SetActive(true);
            }
        }
    }

    public void Close()
    {
        History.Instance.PopHistory(null);
    }

    public void OpenPopup()
    {
        NGUITools.SetActive(gameObject, true);
        WorldAction.BoosterPopupIsShowing = true;

        var children = new List<GameObject>();
        // Every icon is hidden first, so only the stored booster's icon ends up visible.
        foreach (Transform child in BoosterIconContainer.transform)
        {
            children.Add(child.gameObject);
            child.gameObject.SetActive(false);
        }

        // The title is wrapped at 10 characters and spread over two text meshes, so the wrapped
        // text must have at least two lines.
        var title = TextHelper.Wrap(TextResource.GetString("unlockedBoosterPopup.title"), 10).Split('\n');

        Title1.text = title[0];
        Title2.text = title[1];
        BoosterTitle.text = boost.ToPopupText();
        Description.text = TextHelper.Wrap(boost.ToStoreDescriptionText(), 26);

        EnableCorrectBoosterMesh(boost.ToMeshName(), children);

        // Only these three boosters report achievement progress.
        switch (boost)
        {
            case GameBoost.LARGE_BUCKET:
                AchievementManager.AchievementProgress("AUnlockedBucket", 100);
                break;
            case GameBoost.EXTENDED_GUIDE:
                AchievementManager.AchievementProgress("AUnlockedGuide", 100);
                break;
            case GameBoost.EXTRA_MOVES:
                AchievementManager.AchievementProgress("AUnlockedMoves", 100);
                break;
        }
    }

    public void ClosePopup()
    {
        Time.timeScale = 1;
        WorldAction.BoosterPopupIsShowing = false;
        NGUITools.SetActive(gameObject, false);
    }
}
