/*
 * Shows the popup for a newly unlocked world, with that world's icon, localized titles and a
 * greyscale preview of the outfit it unlocks. Open stores the world number and pushes a
 * NavigatePopup onto History, and OpenPopup reads the stored number, so Open must run first.
 * Closing hides the popup and, unless the current level is in the last world, moves the main menu
 * avatar to the next level. Share posts to Facebook, or if there is no session yet, starts
 * connecting and sets destroyManually. When the "world" scene later loads, OnLevelWasLoaded
 * restores the camera and buttons and runs Share again.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;

public class WorldCompletedPopup : SweetMonoBehaviour, IPopup
{
    /// <summary>
    /// World number written by Open and read by OpenPopup.
    /// </summary>
    private int worldUnlocked;
	public GameObject worldIconContainer;

	public GameObject clothesContainer;

	public TextMesh newWorldTitle;
	public TextMesh newItemTitle;

    public Shader GreyscaleShader;

    /// <summary>
    /// Set by Share when it starts a Facebook connect. It makes OnLevelWasLoaded retry the share
    /// and makes ClosePopup destroy the object.
    /// </summary>
    private bool destroyManually;

	public void Open(int world)
	{
	    worldUnlocked = world;

        var history = new NavigatePopup(this);
        History.Instance.PushHistory(history);
    }

    public void OpenPopup()
    {
        NGUITools.SetActive(gameObject, true);

        // The unlocked world also becomes WorldAction's current world.
        WorldAction.CurrentWorld = worldUnlocked;

        // Only the child named "World" plus the number stays active; for example, world 3 shows
        // "World3" and hides all the others.
        foreach (Transform child in worldIconContainer.transform)
        {
            if (child.name == "World" + worldUnlocked)
            {
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        GameObject clothes = null;

        // Worlds 2 to 19 each set both titles and load their own outfit prefab from Resources. Any
        // other number leaves the titles as they were and creates no outfit.
        switch (worldUnlocked)
        {
            case 2:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.windmillForest");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.farmerOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Farmer"));
                break;
            case 3:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.rockyMountain");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.badgerSuit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_OnePiece"));
                break;
            case 4:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.castleHill");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.knightArmor");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Knight"));
                break;
            case 5:
                // World 5 is the only case that also reports achievement progress.
                AchievementManager.AchievementProgress("AUnlockedWorld5", 100);

                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.pumpkinFarm");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.pumpkinOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Pumpkin"));
                break;
            case 6:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.hauntedMansion");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.draculaOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Dracula"));
                break;
            case 7:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.spookyGraveyard");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.mummyOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Mummy"));
                break;
            case 8:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.sleepyTown");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.wereWolfOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Werewolf"));
                break;
            case 9:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.windyRoad");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.snowmanOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Snowman"));
                break;
            case 10:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.boreanFjord");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.vikingOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Viking"));
                break;
            case 11:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.frozenPond");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.eskimoOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Eskimo"));
                break;
            case 12:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.howlingTundra");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.hockeyOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Hockey"));
                break;
            case 13:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.fortSquirrly");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.sheriffOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Cowboy"));
                break;
            case 14:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.hiddenVillage");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.vagabondOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Mexican"));
                break;
            case 15:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.canyonWest");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.hunterOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Indian"));
                break;
            case 16:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.crystalValley");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.cobraOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Cobra"));
                break;
            case 17:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.happyLand");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.candyOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Candy"));
                break;
            case 18:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.cherryHill");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.unicornOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_Unicorn"));
                break;
            case 19:
                newWorldTitle.text = TextResource.GetString("worldCompletedPopup.newWorldTitle.chocolatePalace");
                newItemTitle.text = TextResource.GetString("worldCompletedPopup.newItemTitle.icecreamOutfit");
                clothes = (GameObject) Instantiate(Resources.Load("Avatar/Dress_IceCream"));
                break;
        }

        // The outfit is placed at the container's origin, scaled to 0.46 and turned 180 degrees
        // about Y.
        if (clothes != null)
        {
            clothes.transform.parent = clothesContainer.transform;
            clothes.transform.localScale = Vector3.one*0.46f;
            clothes.transform.localEulerAngles = new Vector3(0, 180, 0);
            clothes.transform.localPosition = Vector3.zero;

            // Renderer.material gives this renderer its own material instance, so only this
            // preview turns grey, and only on the first renderer found in the outfit.
            clothes.GetComponentInChildren<Renderer>().material.shader = GreyscaleShader;
        }
    }

	/// <summary>
	/// Waits the given delay in scaled time, then sets the global time scale.
	/// </summary>
	private System.Collections.IEnumerator ToggleTimeScale(float delay, float timeScale)
	{
		yield return new WaitForSeconds(delay);
		Time.timeScale = timeScale;
	}

	public void ClosePopup()
	{
		NGUITools.SetActive(gameObject, false);

        // Destroy takes effect at the end of the frame, so the avatar placement below still runs.
        if (destroyManually)
        {
            Destroy(gameObject); 
        }

	    // The avatar is moved only when the current level's world is not the last world.
	    if (WorldContainer.GetCORRECTWorldByLevelNumber(UserPrefs.GetInt("CurrentLevel") ) != WorldContainer.MAX_WORLD)
	    {
	        FindObjectOfType<MainMenu>().RotateLeftAndPlaceAvatar(UserPrefs.GetInt("CurrentLevel") + 1);
	    }
	}

    private void Close()
    {
        History.Instance.PopHistory(null);
    }

    /// <summary>
    /// Matches the callback signature that PostLinkToFeed expects, so finishing the post pops
    /// History.
    /// </summary>
    private void Close(FBResult result)
    {
        Close();
    }

    private void Share()
    {
        // Without a Facebook session, History is popped and the flag is set so that the share is
        // retried after the "world" scene loads.
        if (!AdventureFrameworkGrandWizard.Instance.IsFacebook)
        {
            FacebookWrapper.FacebookConnect();
            Close();
            destroyManually = true;
            return;
        }

        // The signed-in user's name goes into the localized caption, and a share metric is
        // recorded before posting.
        var name = AdventureFrameworkGrandWizard.Instance.user.Name;
        MetricsManager.SocialShare("worldunlocked");

        FacebookWrapper.PostLinkToFeed(
            AdventureSettings.FacebookAppURL,
            TextResource.GetString("facebook.worldUnlocked.linkName"),
            TextResource.GetStringFormat("facebook.worldUnlocked.linkCaption", name),
            TextResource.GetString("facebook.worldUnlocked.linkDescription"),
            "https://flowerpop.example/content/img/AdventureBanner.png",
            Close);
    }

    private void OnLevelWasLoaded()
    {
        // Runs only for a pending share, and only when the loaded scene is "world".
        if (!destroyManually || Application.loadedLevelName != "world")
        {
            return;
        }

        // The first camera and the first UIButtonMessage under the root are re-enabled before the
        // share is retried.
        base.transform.root.GetComponentInChildren<Camera>().enabled = true;
        base.transform.root.GetComponentInChildren<UIButtonMessage>().enabled = true;
        Share();
    }
}
