/*
 * Totals the stars of the level buttons beside this counter and shows them as "count/max". Start
 * sums first, then calls Init on each button with this counter. AddStars raises OnStarCounterFull
 * whenever the total reaches the maximum.
 */
using Assets.Cysavan.Extensions;
using UnityEngine;

public class StarCounter : SweetMonoBehaviour
{
    public delegate void StarCounterEventHandler();
    public event StarCounterEventHandler OnStarCounterFull;

    public int Count { get; set; }
    public int Max { get; set; }

    public TextMesh textMesh;

    private void Start()
    {
        Count = 0;
        Max = 0;
        
        // Sibling buttons tagged LevelButton that count stars each add their stars and a maximum
        // of 3: four buttons with 3, 2, 0 and 1 stars show "6/12".
        foreach (Transform childButton in transform.parent)
        {
            if (childButton.tag == "LevelButton")
            {
                var levelButton = childButton.gameObject.GetInterfaceInChildren<ILevelButton>();
    
                if (levelButton == null)
                {
                    continue;
                }
                
                if (levelButton.CountStars)
                {
                    Count += levelButton.Stars;
                    Max += 3;
                }
            }
        }
        
        textMesh.text = string.Format("{0}/{1}", Count, Max);

        // A second pass so every button is initialized only after the totals are complete.
        foreach (Transform childButton in transform.parent)
        {
            if (childButton.tag == "LevelButton")
            {
                var levelButton = childButton.gameObject.GetInterfaceInChildren<ILevelButton>();
                
                if (levelButton == null)
                {
                    continue;
                }
                
                levelButton.Init(this);
            }
        }
    }


    public void AddStars(int stars)
    {
        Count += stars;
        textMesh.text = string.Format("{0}/{1}", Count, Max);

        // The flag is set only when a handler is subscribed, and it is set again on each later
        // call at or above Max.
        if (Count >= Max && OnStarCounterFull != null)
        {
            WorldAction.AllStarsAreCollected = true;
            OnStarCounterFull();
        }
    }

    /// <summary>
    /// With no counting buttons Max is 0, so this is true at once.
    /// </summary>
    public bool IsAllStarsCollected()
    {
        return Count >= Max;
    }
}
