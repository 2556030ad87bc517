/*
 * Drives one level button on the map. InitCoroutine works out whether the level is locked, current
 * or playable from LevelService.CurrentLevel. It then shows the earned stars, the objective icon,
 * a friend pin and a booster chest, and waits for any open HalloweenPopup before animating newly
 * earned stars. While those stars wait to animate, Stars reports the old count, so the static
 * display and LightUpStars agree. LevelIndex must be assigned before Init, because unlock state,
 * stars, settings and friends all key on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Cysavan.Flowerpop.GameModes;
using Assets.Cysavan.Extensions;

public class LevelButton : SweetMonoBehaviour, ILevelButton
{
    public GameObject sparkle;
    public TextMesh NumberText;
    /// <summary>
    /// Set only once a pin has been created, so repeated calls with friends present never add a
    /// second pin.
    /// </summary>
    bool friendsAdded = false;
    public GameObject[] stars = new GameObject[3];
    public GameObject Acorn;
    public GameObject Flower;
    public GameObject Score;
    public GameObject ClearAll;
    public GameObject notUnlocked;
    /// <summary>
    /// Starts true and is cleared in InitCoroutine before SetUpTreasureChest runs, because
    /// PlaceBoosterTreasureChest depends on it.
    /// </summary>
    bool isUnlocked  = true;
    public GameObject currentLevelGlow;
    public GameObject TweenObject;

    public Transform WayPointTransform;

    int numStars = 0;

    public Transform WayPoint { get { return WayPointTransform; } }

    public int LevelIndex { get; set; }
    public MapSettings Settings { get; set; }
    public void AddFacebookFriends()
    {
        if (friendsAdded)
        {
            return;
        }
        int numFriends = 0;
        Vector3 FriendPinLocation = new Vector3(2, -1.0f, 0.5f);
        List<UserDetails> Friends;
        if (FacebookWrapper.FriendsOnLevelPositions.TryGetValue(this.LevelIndex, out Friends))
        {
            numFriends = Friends.Count;
        }

        if (numFriends > 0)
        {
            GameObject obj = (GameObject)Instantiate(Resources.Load("FriendPin"));
            obj.transform.parent = this.gameObject.transform;
            obj.transform.localPosition = FriendPinLocation;
            // GetComponentInChildren<Transform> returns the pin's own transform, so this
            // enumerates its direct children and enables only the one named for the friend count.
            foreach (Transform child in obj.GetComponentInChildren<Transform>())
            {
                if (numFriends == 1 && child.gameObject.name == "One")
                {
                    child.gameObject.SetActive(true);
                }
                else if ((numFriends) > 1 && child.gameObject.name == "Several")
                {
                    child.gameObject.SetActive(true);
                }
            }
            friendsAdded = true;
        }
    }

    public int Stars
    {
        get
        {
            // For a just-completed level whose new stars are still pending, the pre-completion
            // count is returned, so InitCoroutine shows only the old stars and LightUpStars adds
            // the rest.
            if (LevelIndex == LevelService.CompletedLevel && LevelService.NewStarsAcquired)
            {
                return LevelService.OldStars;
            }
            return LevelService.NumberOfStars(LevelIndex);
        }
    }

    public void Init(StarCounter starCounter)
    {
        StartCoroutine(InitCoroutine());
    }

    private IEnumerator InitCoroutine()
    {
        // Example: CurrentLevel() of 4 gives nextLevel 5, so button 6 is locked, button 5 glows if
        // it is within MAX_LEVEL, and buttons up to 4 are plain unlocked.
        int nextLevel = LevelService.CurrentLevel() + 1;
        currentLevelGlow.SetActive(false);
        if (nextLevel < LevelIndex)
        {
            isUnlocked = false;
        }
        else if (nextLevel == LevelIndex && LevelIndex <= WorldContainer.MAX_LEVEL)
        {
            currentLevelGlow.SetActive(true);
        }

        stars[0].SetActive(false);
        stars[1].SetActive(false);
        stars[2].SetActive(false);
        sparkle.SetActive(false);
        
        // Only one star object is shown, stars[Stars - 1], matching LightUpStars, which hides
        // lower indices. Unlocked levels below three stars also get the sparkle.
        if (Stars == 3)
        {
            stars[2].SetActive(true);
        }
        else if (isUnlocked)
        {
            sparkle.SetActive(true);
        }
        if (Stars == 2)
        {
            stars[1].SetActive(true);
        }
        if (Stars == 1)
        {
            stars[0].SetActive(true);
        }

        NumberText.text = LevelIndex.ToString();

        SetUpTreasureChest();

        Settings = MapSettingsManager.Instance.GetLevelSettings(LevelIndex);
        AddFacebookFriends();


        GameObject currentObject = null;

        // A locked level swaps the objective icon for notUnlocked, and the current level gets
        // CurrentLevelMat instead.
        currentObject = SettCurrentObject(currentObject);

        if (!isUnlocked)
        {
            currentObject = notUnlocked;
        }
        else if (nextLevel == LevelIndex && LevelIndex <= WorldContainer.MAX_LEVEL)
        {
            currentObject.renderer.material = Resources.Load("CurrentLevelMat") as Material;
        }

        currentObject.SetActive(true);

        // The star animation is held back, polling once per frame, until any open HalloweenPopup
        // closes.
        HalloweenPopup popup = FindObjectOfType<HalloweenPopup>();
        if (popup)
        {
            while (popup.IsOpen)
            {
                yield return null;
            }
        }

        // NewStarsAcquired is cleared before the animation starts so it plays only once.
        if (LevelIndex == LevelService.CompletedLevel && LevelService.NewStarsAcquired)
        {
            WorldAction.IsCollectingStars = true;
            LevelService.NewStarsAcquired = false;
            StartCoroutine(LightUpStars(LevelService.OldStars, LevelService.NumberOfStars(LevelIndex)));
        }
    }

    private GameObject SettCurrentObject(GameObject currentObject)
    {
        switch (Settings.Objective.ObjectiveIcon)
        {
            case IconType.None:
                currentObject = Flower;
                break;
            case IconType.Flower:
                currentObject = Flower;
                break;
            case IconType.ClearAll:
                currentObject = ClearAll;
                break;
            case IconType.Acorn:
                currentObject = Acorn;
                break;
            case IconType.Score:
                currentObject = Score;
                break;
            default:
                break;
        }
        return currentObject;
    }

    void OnClick()
    {
        // Clicks do nothing on locked levels, levels past MAX_LEVEL, or while
        // WorldAction.AllowFastProgress() is false.
        if (isUnlocked && WorldAction.AllowFastProgress() && LevelIndex <= WorldContainer.MAX_LEVEL)
            StartCoroutine(ClickEffect());
    }

    IEnumerator ClickEffect()
    {
        // Shrinks to 0.8 over 0.1 s and grows back over 0.1 s. The 0.2 s wait covers the growth
        // plus a further 0.1 s before MainMenu handles the click.
        TweenScale t = TweenScale.Begin(TweenObject, 0.1f, Vector3.one * 0.8f);
        t.method = UITweener.Method.Linear;
        yield return new WaitForSeconds(0.1f);
        t = TweenScale.Begin(TweenObject, 0.1f, Vector3.one);
        t.method = UITweener.Method.Linear;
        yield return new WaitForSeconds(0.2f);
        var mainMenu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
        mainMenu.LevelButtonClick(this);
    }

    /// <summary>
    /// Example: oldStars 1 and newStars 3 show stars[1], then stars[2], each after 0.5 s, hiding
    /// lower indices each time. CollectStars then receives 2. The game state is set to
    /// TUTORIAL_RUNNING first.
    /// </summary>
    IEnumerator LightUpStars(int oldStars, int newStars)
    {
        GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
        int star = oldStars;
        while (star < newStars)
        {
            yield return new WaitForSeconds(0.5f);
            stars[star].SetActive(true);
            AudioManager.Instance.PlaySoundPersistent("Combo Hit");
            ParticleSystem particleEffect = stars[star].GetComponentInChildren<ParticleSystem>();
            particleEffect.Play();
            for (int i = 0; i < star; i++)
            {
                stars[i].SetActive(false);
            }
            star++;
        }
        CollectStars collectStars = GameObject.Find("CollectStars").GetComponent<CollectStars>();
        collectStars.Collect(this.transform.position, newStars - oldStars);
    }

    public bool CountStars { get { return true; } }

    #region Booster treauser chest

    private void SetUpTreasureChest()
    {
        if (PlaceBoosterTreasureChest())
        {
            // Parented to WayPoint so the chest follows it. Its rotation comes from LookRotation
            // of the camera's position vector.
            GameObject chestObject =  (GameObject) Instantiate(GameLibrary.GetObject("BoosterTreasureChest"),
                                                    WayPoint.position, Quaternion.LookRotation(Camera.main.transform.position));
            chestObject.transform.parent = WayPoint;
        }
    }

    /// <summary>
    /// Checks the boost for LevelIndex - 1, so a locked level shows a chest when BoostManager
    /// reports a boost for the level before it.
    /// </summary>
    private bool PlaceBoosterTreasureChest()
    {
        // Only want to indicate a booster on a level that has not been unlocked
        return BoostManager.UnlockForLevel(LevelIndex - 1) != GameBoost.NONE && !isUnlocked;
    }
    #endregion
}
