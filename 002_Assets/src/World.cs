/*
 * Controls one world scene on the map menu. It swaps between a high-detail and a low-detail model
 * and shows a lock overlay when the player has not reached this world. When it becomes the
 * high-detail view, it places the avatar and switches the shared background. WorldContainer
 * positions these objects and calls CheckLock and the switch methods; lock state lives in the
 * locked flag and the HiResLock object.
 */
using Assets.Cysavan.Flowerpop.GUI;
using UnityEngine;

public class World : SweetMonoBehaviour
{
	public GameObject HiRes;
	public GameObject LowRes;
	public GameObject HiResLock;
	public GameObject LowResLock;
	public BackgroundType background = BackgroundType.EPIC_FOREST;

	public int LevelIndex = 0;
	public string WorldBackground;

	private bool locked;
	private Background backgroundScript;

	private void Awake()
	{
		backgroundScript = FindObjectOfType<Background>();

		SwitchLowRes();

		HiResLock.SetActive(false);

		// Worlds beyond the last level's world or MAX_WORLD get a coming-soon model instead of the
		// lock. For example, LevelIndex 23 qualifies while the stored current level is not 220,
		// since level 220 then maps to world 22.
		if (WorldContainer.GetWorldByLevelNumber(WorldContainer.MAX_LEVEL) < LevelIndex || (LevelIndex > WorldContainer.MAX_WORLD))
		{
			DestroyImmediate(HiResLock);
			HiResLock = (GameObject)Instantiate(ResourceHandler.Load("Worlds/ComingSoon"));
			HiResLock.transform.parent = this.transform;
			HiResLock.transform.position = this.transform.position;
			HiResLock.transform.localPosition = new Vector3(-1.5f, 19, -26);
			HiResLock.transform.localRotation = Quaternion.Euler(353.6058f, 90.96299f, 6.287779f);
			locked = true;
		}
	}

	public void SwitchHiRes()
	{
		HiRes.SetActive(true);
		LowRes.SetActive(false);

		if (locked)
		{
			HiResLock.SetActive(true);
		}

		// The avatar level comes from LastPlayedLevel, falling back to CurrentLevel and then to 0.
		MainMenu.worlds.PlaceAvatarIfWorldExists(UserPrefs.GetInt("LastPlayedLevel", UserPrefs.GetInt("CurrentLevel", 0)), LevelIndex);
		backgroundScript.SetBackgroundForCurrentWorld(this.WorldBackground);
	}

	public void SwitchLowRes()
	{
		HiRes.SetActive(false);
		LowRes.SetActive(true);
		
		if (locked)
		{
			HiResLock.SetActive(false);
		}
	}

	private void lockWorld()
	{
		// The overlay is shown only if the high-detail model is active; otherwise SwitchHiRes
		// shows it later through the locked flag.
		if (HiRes.activeSelf)
			HiResLock.SetActive(true);

		locked = true;
	}

	private void unlockWorld()
	{
		HiResLock.SetActive(false);
		locked = false;
	}

	public void CheckLock()
	{
		int level = UserPrefs.GetInt("CurrentLevel", 0);
		// The world locks when the player's current level maps to an earlier world, or when it
		// lies past the level or world limits. For example, current level 15 is shifted to 16 by
		// GetWorldByLevelNumber, giving world 2, so worlds 3 and up lock.
		if (WorldContainer.GetWorldByLevelNumber(level) < LevelIndex || WorldContainer.GetWorldByLevelNumber(WorldContainer.MAX_LEVEL) < LevelIndex || (LevelIndex > WorldContainer.MAX_WORLD))
		{
			lockWorld();
		}
		else
		{
			unlockWorld();
		}
	}

	public bool HasUnlockedBonusLevel() 
	{
		BonusLevelButton bonusLevelButton = GetComponentInChildren<BonusLevelButton>();
		// Needs a BonusLevelButton among this world's children; the result is the inverse of that
		// button's isLocked.
		return !bonusLevelButton.isLocked;
	}

}
