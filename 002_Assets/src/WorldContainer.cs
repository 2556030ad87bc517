/*
 * Keeps a sliding window of three world scenes on the map menu (previous, current and next) and
 * animates turning between them. The constructor loads the window around a starting world, and
 * RotateLeft or RotateRight move the window by one world. Rotate slides the worlds between fixed
 * coordinates and swaps detail levels partway through; shiftWorlds then destroys the world that
 * fell out and loads the new neighbour. currentWorldIndex is zero-based, while prefab names and
 * World.LevelIndex use one-based numbers; static helpers map level numbers to world numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldContainer
{

    /// <summary>
    /// Highest level number; GetWorldByLevelNumber maps it to world 22, or to 23 when it is the
    /// stored current level.
    /// </summary>
    public const int MAX_LEVEL = 220;
    public const int MAX_WORLD = 23;

    private const int TOTAL_WORLDS = 23;
    private int currentWorldIndex = 0;
    private MainMenu mainMenu;
    /// <summary>
    /// Slot 0 is the previous world, slot 1 the current and slot 2 the next; a slot is null when no
    /// world exists on that side.
    /// </summary>
    private World[] worldObjects = new World[3];

    /// <summary>
    /// Five anchor points: slot i rests at index i + 1, and indices 0 and 4 are where a world
    /// slides to when it leaves the window.
    /// </summary>
    private List<Vector3> worldCoords = new List<Vector3> {
        new Vector3(-12.1f, -66.6f, -160.08f),
		new Vector3(1.84f, -66.6f, -96.2f),
		new Vector3(115.3284f, 32.96025f, -1.088487f),
        new Vector3(-135.8f, 4.45f, 95.6f),
        new Vector3(-166.09f, 45.5f, 95.6f)
    };

    private List<Vector3> startPositions = new List<Vector3>();
    private List<Vector3> endPositions = new List<Vector3>();
    private List<Vector3> controlPoints = new List<Vector3>();

    public WorldContainer(int currentWorldIndex, MainMenu menu)
    {
        mainMenu = menu;
        // Callers pass a one-based world number, which is stored zero-based.
        this.currentWorldIndex = currentWorldIndex - 1;
        Idle = true;

        loadWorlds();

        // CurrentWorld must be set after loadWorlds has filled slot 1.
        CurrentWorld = worldObjects[1];

        controlPoints.Add((worldCoords[2] + worldCoords[3]) / 2 + new Vector3(0, 0, 60));
        controlPoints.Add((worldCoords[1] + worldCoords[2]) / 2 + new Vector3(0, 0, -40));
        
        // Placement also runs CheckLock on each loaded world.
        SetupInitialPositionsOfWorlds();
    }

    public World CurrentWorld
    {
        get;
        private set;
    }
    
    public bool Idle { get; set; }

    private int currentWorldNumber
    {
        get
        {
            // One-based number used for prefab names and limit checks; for example, index 4 gives
            // World5.
            return currentWorldIndex +1;
        }
    }

    private void shiftWorlds(int indexModifier)
    {
        // A positive modifier moves forward: the slots shift down and the next world is loaded.
        // Rotate has already changed currentWorldIndex, so currentWorldNumber is the new current
        // world here.
        if (indexModifier > 0)
        {
            if (worldObjects[0] != null)
            {
                UnityEngine.Object.Destroy(worldObjects[0].gameObject);
            }
            
            worldObjects[0] = worldObjects[1];
            worldObjects[1] = worldObjects[2];
            
            // Past the last world the next slot stays null, which IsNotAtEnd reports.
            if (currentWorldNumber < MAX_WORLD)
            {
                GameObject obj = (GameObject)UnityEngine.Object.Instantiate(ResourceHandler.Load("Worlds/World" + (currentWorldNumber + 1)));
                worldObjects[2] = obj.GetComponent<World>();
                PlaceWorldInCorrectPlace(2);
            }
            else 
            {
                worldObjects[2] = null;
            }
        }
        else
        {
            if (worldObjects[2] != null)
            {
                UnityEngine.Object.Destroy(worldObjects[2].gameObject);
            }
            
            worldObjects[2] = worldObjects[1];
            worldObjects[1] = worldObjects[0];
          
            // For example, turning back from world 5 leaves currentWorldNumber at 4, so World3 is
            // loaded into slot 0.
            if (currentWorldNumber > 1)
            {
                GameObject obj = (GameObject)UnityEngine.Object.Instantiate(ResourceHandler.Load("Worlds/World" + (currentWorldNumber - 1)));
                worldObjects[0] = obj.GetComponent<World>();
                PlaceWorldInCorrectPlace(0);
            }
            else 
            {
                worldObjects[0] = null;
            }
        }

        CurrentWorld = worldObjects[1];
    }

    public void PlaceAvatarIfWorldExists(int level, int worldIndex)
    {

        int world = GetWorldByLevelNumber(level);

        // Levels past the last world are clamped so they still resolve to world 23.
        if (world > MAX_WORLD)
        {
            world = MAX_WORLD;
        }

        // Only the call whose world index matches the level's world places the avatar; every other
        // call returns at once.
        if (world != worldIndex)
        {
            return;
        }

        foreach (World w in worldObjects)
        {
            if (w == null)
            {
                continue;
            }

            if (w.LevelIndex == world)
            {

                // For the player's stored current level, the avatar is placed with level + 1.
                if (level == UserPrefs.GetInt("CurrentLevel"))
                {
                    mainMenu.PlaceAvatar(w.HiRes, level + 1);
                }
                else 
                {
                    mainMenu.PlaceAvatar(w.HiRes, level);
                }

                // Needs an object named DawnOwl carrying a DawnOwl component in the scene.
                GameObject.Find("DawnOwl").GetComponent<DawnOwl>().PositionDawnOwl();
            }

        }
    }


    private void loadWorlds()
    {
        // Existing slots are destroyed first; at construction they are all null.
        if (worldObjects[0] != null)
        {
            UnityEngine.Object.Destroy(worldObjects[0].gameObject);
        }

        if (worldObjects[1] != null)
        {
            UnityEngine.Object.Destroy(worldObjects[1].gameObject);
        }

        if (worldObjects[2] != null)
        {
            UnityEngine.Object.Destroy(worldObjects[2].gameObject);
        }

        GameObject gameObject;

        // Neighbours are loaded only within 1..MAX_WORLD, so world 1 has no previous slot and
        // world 23 has no next slot.
        if (currentWorldNumber > 1)
        {
            gameObject = (GameObject)UnityEngine.Object.Instantiate(ResourceHandler.Load("Worlds/World" + (currentWorldNumber - 1)));
            worldObjects[0] = gameObject.GetComponent<World>();
        } 

        gameObject = (GameObject)UnityEngine.Object.Instantiate(ResourceHandler.Load("Worlds/World" + currentWorldNumber));
        worldObjects[1] = gameObject.GetComponent<World>();

        if (currentWorldNumber < MAX_WORLD)
        {
            gameObject = (GameObject)UnityEngine.Object.Instantiate(ResourceHandler.Load("Worlds/World" + (currentWorldNumber + 1)));
            worldObjects[2] = gameObject.GetComponent<World>();
        }
    }

    private void setLeftStart()
	{
		// Used when indexModifier is negative: each slot moves one anchor higher, from coordinates
		// 1–3 to 2–4.
		startPositions = new List<Vector3>();
		endPositions = new List<Vector3>();
		
		startPositions.Add(worldCoords[1]);
		endPositions.Add(worldCoords[2]);
		
        startPositions.Add(worldCoords[2]);
		endPositions.Add(worldCoords[3]);

        startPositions.Add(worldCoords[3]);
		endPositions.Add(worldCoords[4]);
	}
	
    private void setRightStart()
	{
		// Used when indexModifier is positive: each slot moves one anchor lower, from coordinates
		// 1–3 to 0–2.
		startPositions = new List<Vector3>();
		endPositions = new List<Vector3>();
		
		startPositions.Add(worldCoords[1]);
		endPositions.Add(worldCoords[0]);
		
        startPositions.Add(worldCoords[2]);
		endPositions.Add(worldCoords[1]);
		
        startPositions.Add(worldCoords[3]);
		endPositions.Add(worldCoords[2]);
	}
	
	public static int GetCurrentWorld()
    {
        int currentWorld;
        // A signed-in user with a user record uses that record's CurrentLevel; otherwise the
        // stored CurrentLevel is used.
        if (AdventureFrameworkGrandWizard.Instance.IsAuthenticated && AdventureFrameworkGrandWizard.Instance.user != null)
        {
            currentWorld = GetWorldByLevelNumber(AdventureFrameworkGrandWizard.Instance.user.CurrentLevel);
        }
		else
        {
			currentWorld = GetWorldByLevelNumber(UserPrefs.GetInt("CurrentLevel", 0));
        }

		// Clamped so that levels past the final world still report world 23.
		return Math.Min(currentWorld, MAX_WORLD);
	}
	
    public static int GetWorldByLevelNumber(int levelNumber) {
        // Negative input returns its absolute value without any range check; for example, -5 gives
        // 5.
        if (levelNumber < 0) {
            return -levelNumber;
        }

        // The stored current level counts as the following level, so when the player is on level
        // 10 it maps to world 2, not world 1.
        if (levelNumber == UserPrefs.GetInt("CurrentLevel"))
        {
            levelNumber += 1;
        }

        // Ten levels per world: 1–10 is world 1, 11–20 world 2, and so on up to 211–220 for world
        // 22; level 0 gives world 1.
        if (levelNumber <= 10)
        {
            return 1;
        }
        else if (levelNumber <= 20)
        {
            return 2;
        }
        else if (levelNumber <= 30)
        {
            return 3;
        }
        else if (levelNumber <= 40)
        {
            return 4;
        }
        else if (levelNumber <= 50)
        {
            return 5;
        }
        else if (levelNumber <= 60)
        {
            return 6;
        }
        else if (levelNumber <= 70)
        {
            return 7;
        }
        else if (levelNumber <= 80)
        {
            return 8;
        }
        else if (levelNumber <= 90)
        {
            return 9;
        }
        else if (levelNumber <= 100)
        {
            return 10;
        }
        else if (levelNumber <= 110)
        {
            return 11;
        }
        else if (levelNumber <= 120)
        {
            return 12;
        }
        else if (levelNumber <= 130)
        {
            return 13;
        }
        else if (levelNumber <= 140)
        {
            return 14;
        }
        else if (levelNumber <= 150)
        {
            return 15;
        }
        else if (levelNumber <= 160)
        {
            return 16;
        }
        else if (levelNumber <= 170)
        {
            return 17;
        }
        else if (levelNumber <= 180)
        {
            return 18;
        }
        else if (levelNumber <= 190)
        {
            return 19;
        }
        else if (levelNumber <= 200)
        {
            return 20;
        }
        else if (levelNumber <= 210)
        {
            return 21;
        }
        else if (levelNumber <= MAX_LEVEL)
        {
            return 22;
        }
        else if (levelNumber <= 400)
        {
            return 23;
        }

        // Levels above 400 return world 10.
        return 10; //fallback
    }

    /// <summary>
    /// Same mapping but without the current-level shift.
    /// </summary>
    public static int GetCORRECTWorldByLevelNumber(int levelNumber) {
        if (levelNumber < 0) {
            return -levelNumber;
        }

        // Uses the same ten-level bands; for example, 10 gives 1 and 11 gives 2 whatever the
        // stored current level is.
        if (levelNumber <= 10)
        {
            return 1;
        }
        else if (levelNumber <= 20)
        {
            return 2;
        }
        else if (levelNumber <= 30)
        {
            return 3;
        }
        else if (levelNumber <= 40)
        {
            return 4;
        }
        else if (levelNumber <= 50)
        {
            return 5;
        }
        else if (levelNumber <= 60)
        {
            return 6;
        }
        else if (levelNumber <= 70)
        {
            return 7;
        }
        else if (levelNumber <= 80)
        {
            return 8;
        }
        else if (levelNumber <= 90)
        {
            return 9;
        }
        else if (levelNumber <= 100)
        {
            return 10;
        }
        else if (levelNumber <= 110)
        {
            return 11;
        }
        else if (levelNumber <= 120)
        {
            return 12;
        }
        else if (levelNumber <= 130)
        {
            return 13;
        }
        else if (levelNumber <= 140)
        {
            return 14;
        }
        else if (levelNumber <= 150)
        {
            return 15;
        }
        else if (levelNumber <= 160)
        {
            return 16;
        }
        else if (levelNumber <= 170)
        {
            return 17;
        }
        else if (levelNumber <= 180)
        {
            return 18;
        }
        else if (levelNumber <= 190)
        {
            return 19;
        }
        else if (levelNumber <= 200)
        {
            return 20;
        }
        else if (levelNumber <= 210)
        {
            return 21;
        }
        else if (levelNumber <= MAX_LEVEL)
        {
            return 22;
        }
        else if (levelNumber <= 400)
        {
            return 23;
        }

        return 10; //fallback
    }
	
    private void SetupInitialPositionsOfWorlds()
    {
        for (int i = 0; i < worldObjects.Length; i++) 
        {
            PlaceWorldInCorrectPlace(i);
        }
    }

    private void PlaceWorldInCorrectPlace(int index)
    {
        if (worldObjects[index] != null)
        {
            worldObjects[index].transform.position = GetCorrectPositionForWorld(index);
            // Lock state is rechecked whenever a world is placed, so newly loaded neighbours get
            // their overlay from current progress.
            worldObjects[index].CheckLock();
        }
    }

    private Vector3 GetCorrectPositionForWorld(int index)
    {
        return worldCoords[index + 1];
    }

    public IEnumerator RotateRight() {
        // Turns only happen in the menu state MainMenu requires; otherwise the coroutine ends straight away.
        if (GameStateContainer.currentState != GameState.IN_MENU) {
            yield break;
        }

        // Turning right moves back one world and does nothing at index 0, the first world.
        IEnumerator rotation = Rotate((currentWorldIndex == 0), currentWorldIndex, -1);
        while (rotation.MoveNext()) {
            yield return rotation.Current;
        }
    }

    public IEnumerator RotateLeft() {
        if (GameStateContainer.currentState != GameState.IN_MENU) {
            yield break;
        }

        // Turning left moves forward one world and does nothing at index 22, the zero-based form
        // of world 23.
        IEnumerator rotation = Rotate((currentWorldIndex == 22), currentWorldIndex + 1, 1);
        while (rotation.MoveNext()) {
            yield return rotation.Current;
        }
    }

    private IEnumerator Rotate(bool atStopValue, int pivot, int indexModifier)
    {
       
        if (atStopValue)
        {
            yield break;
        }

        // Idle is false for the whole animation and returns to true just before the window shifts.
        Idle = false;
    
        // The index changes before the animation, so shiftWorlds afterwards loads around the new
        // world.
        currentWorldIndex += indexModifier;
        
        float t = 0.0f;
        float rate = 6f;

        if (indexModifier < 0)
        {
            setLeftStart();
        }
        else 
        {
            setRightStart();
        }
      
        bool hasSwitched = false;

        while (t < 1.0f)
        {
            // The detail swap happens once, on the first step where t has reached 0.35.
            if (t>= 0.35f && !hasSwitched)
            {
                SwitchBetweenLoResAndHighRes(indexModifier);

                hasSwitched = true;
            }

            // t grows by six times the frame time per step and is capped at 1.
            t += Time.deltaTime * rate;
            t = Mathf.Min(1.0f, t);
            // Smoothstep easing: t of 0.25 gives 0.15625, 0.5 gives 0.5 and 1 gives 1.
            var easedT = t * t * (3 - 2 * t);
            for (int i = 0; i <= worldObjects.Length - 1; i++)
            {
                if (worldObjects[i] == null)
                {
                    continue;
                }
                worldObjects[i].transform.position = Vector3.Lerp(startPositions[i], endPositions[i], easedT);

                // A frame is yielded after each moved world, so one step of t spans up to three
                // frames.
                yield return null;
            }
        }
        
        Idle = true;
        
        // The shift happens after the last positions are set; slot 1 then holds the new current
        // world.
        shiftWorlds(indexModifier);
    }

    private void SwitchBetweenLoResAndHighRes(int indexModifier)
    {
        // Going back shows slot 0 in high detail and going forward shows slot 2. Those slots are
        // non-null here because Rotate stops at the first and last worlds.
        if (indexModifier < 0)
        {
            worldObjects[1].SwitchLowRes();
            worldObjects[0].SwitchHiRes();
        }
        else
        {
            worldObjects[1].SwitchLowRes();
            worldObjects[2].SwitchHiRes();
        }
    }


    private Vector3 CubicBezier(Vector3 start, Vector3 control, Vector3 end, float t)
    {
        // Quadratic blend of three points; at t of 0.5 the weights are 0.25, 0.5 and 0.25.
        return  (1-t)*(1-t) * start + 
			    2*t*(1-t)*control + 
			    t*t*end;
    }

	public bool[] IsNotAtEnd()
	{
		bool[] value = new bool[2];

		// The first entry says whether a previous world exists, and the second whether a next
		// world exists.
		value[0] = worldObjects[0] != null;
		value[1] = worldObjects[2] != null;
		
		return value;
	}
}
