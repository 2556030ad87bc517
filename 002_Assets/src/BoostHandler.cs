using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * 	This singleton holds the power-ups chosen in the lobby, both permanent and temporary, and applies
 * 	them when a game starts.
 **/ 
public class BoostHandler : SweetMonoBehaviour
{
	private static BoostHandler instance = null;

	public static BoostHandler Instance 
	{
		get { return instance; }
	}

	private ArrayList permanentBoosts = new ArrayList();
	private ArrayList temporaryBoosts = new ArrayList();

	public ArrayList PermanentBoosts 
	{
		get { return permanentBoosts; }
	}
	
	public ArrayList TemporaryBoosts 
	{
		get { return temporaryBoosts; }
	}
	
	/**
	 * 	Any object with the Boostmanager will load in permanent boosts.
	 **/ 
	private void Awake()
	{

		// If there is already a BoostManager in the game, don't let this one be the singleton.
		GameObject result = GameObject.Find("BoostManager");
		// When no instance is set yet, whatever object is named BoostManager supplies it, even if
		// it is not this object.
		if(result != null && instance == null)
			instance = result.GetComponent<BoostHandler>();
		
		// Avoid degenerative copies.
		if (instance != null && instance != this) 
		{
			// Duplicates are destroyed so the first handler's boost lists survive scene loads.
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(gameObject);

	
		// Load in permanent boosts.
		loadPermanentBoosts();
	}
	
	/**
	 * 	Apply all active power-ups when a new game is loaded in.
	 **/ 
	public void HandleGameStartup()
	{
		PeggleCannon cannon = LevelData.MainHUD.mainCannon.GetComponent<PeggleCannon>();

		LevelData levelDataReference = LevelData.MainHUD;
		
		// Merge settings from the boost manager to the level data.
		foreach(GameBoost currentTemporaryBoost in temporaryBoosts) {
			// Temporary boosts are copied before the ConsumeBoost calls below remove them, so
			// UsedBoosts still lists every boost used.
			levelDataReference.UsedBoosts.Add(currentTemporaryBoost);
		}
		
		// The main ring of the game has a more complicated scale.  Changing scale affects all proper
		// children, which means that things that shouldn't expand do.  These have to be manually set.
		if(IsBoostActive(GameBoost.LARGE_BUCKET))
		{
			GameObject ring = GameObject.FindGameObjectWithTag("LuckyPot");
      if(ring != null)
      {
			    // This is consumed only when a LuckyPot ring exists; otherwise the boost stays
			    // queued.
			    ConsumeBoost(GameBoost.LARGE_BUCKET);
			    LuckyPot lp = ring.GetComponentInChildren<LuckyPot>();
			    if(lp!=null)
          {
            if(lp.resizableObjects!=null){
              // Resizable objects are doubled, or scaled by 1.5 on the two listed backgrounds. An
              // UNKNOWN background falls back to the inherited one.
              float factor = 2f;

              var bg = levelDataReference.mapSettings.Background;
              if(bg == BackgroundType.UNKNOWN)
              {
                bg = LevelData.bgToInherit ;
              }
              if(bg == BackgroundType.CASTLE_HILL||bg == BackgroundType.ROCKY_MOUNTAIN)
              {
                factor = 1.5f;
              }
              foreach (GameObject o in lp.resizableObjects)
              {
                o.transform.localScale *= factor;
              }

            }
          }
        }
		}
		
		// Extra moves give the player three more shots.
		if(IsBoostActive(GameBoost.EXTRA_MOVES) && cannon != null)
		{
			// This and TWO_BALLS are consumed only when a cannon exists; EXTENDED_GUIDE is
			// consumed even without one.
			ConsumeBoost(GameBoost.EXTRA_MOVES);
			levelDataReference.AddBalls(3);
		}
		
		// Full guide change.
		if(IsBoostActive(GameBoost.EXTENDED_GUIDE)) 
		{
			ConsumeBoost(GameBoost.EXTENDED_GUIDE);
			
			if(cannon != null)
				cannon.SetGuideLength(40);
		}
		
		// Allow one more ball alive at once.
		if(IsBoostActive(GameBoost.TWO_BALLS) && cannon != null)
		{
			ConsumeBoost(GameBoost.TWO_BALLS);
			levelDataReference.NumBallsAliveAtOnce++;	
		}
		
		// The main combopeg logic is in the level data class, which this tells to use two combo pegs instead.
		if(IsBoostActive(GameBoost.TWO_NUTS))
		{
			ConsumeBoost(GameBoost.TWO_NUTS);
			// Both this boost and PERMANENT_EXTRA_COMBOPEG set two combo pegs, so having both
			// still gives two.
			LevelData.MainHUD.comboPeg = new GameObject[2];
		}
		
		// Pre-load an explosive peg in the set pegs.
		if(IsBoostActive(GameBoost.STARTWITH_PEG_EXPLODING))
		{
			ConsumeBoost(GameBoost.STARTWITH_PEG_EXPLODING);
			LevelData.MainHUD.explosivePegs.ForcedPegs ++;
		}
		
		// Another preload ability.
		if(IsBoostActive(GameBoost.STARTWITH_PEG_SPAWNBALL))
		{
			ConsumeBoost(GameBoost.STARTWITH_PEG_SPAWNBALL);
			LevelData.MainHUD.spawnBallPegs.ForcedPegs ++;
		}
		
		// A third preload ability.
		if(IsBoostActive(GameBoost.STARTWITH_PEG_RUBBER))
		{
			ConsumeBoost(GameBoost.STARTWITH_PEG_RUBBER);
			LevelData.MainHUD.rubberPegs.ForcedPegs ++;
		}
		
		// A fourth preload ability.
		if(IsBoostActive(GameBoost.STARTWITH_PEG_HIVE))
		{
			ConsumeBoost(GameBoost.STARTWITH_PEG_HIVE);
			LevelData.MainHUD.hivePegs.ForcedPegs ++;
		}
		
		// Permanent boost to add a ball.
		if(IsBoostActive(GameBoost.PERMANENT_EXTRA_MOVE) && cannon != null)
		{	
			// Permanent boosts are never consumed, so they apply to every game.
			levelDataReference.AddBalls(1);
		}
		if(IsBoostActive(GameBoost.PERMANENT_EXTRA_COMBOPEG))
		{
			LevelData.MainHUD.comboPeg = new GameObject[2];
		}
	}
	
	/**
	 * 	Permanent boosts are loaded in where there is a boost count above 0.
	 **/ 
	private void loadPermanentBoosts()
	{
		// Counts are read only at Awake and in RefreshPermanentBoosts, so purchases show up only
		// after a refresh.
		if(BoostManager.BoostCount(GameBoost.PERMANENT_EXTRA_COMBOPEG) >= 1)
		{
			permanentBoosts.Add(GameBoost.PERMANENT_EXTRA_COMBOPEG);
		}
		if(BoostManager.BoostCount(GameBoost.PERMANENT_EXTRA_MOVE) >= 1)
		{
			permanentBoosts.Add(GameBoost.PERMANENT_EXTRA_MOVE);
		}
	}

	/**
	 * 	True when either the permanent or temporary arraylist holds a certain value.  This is checking whether
	 * 	a power-up was used or not.
	 **/ 
	public bool IsBoostActive(GameBoost boost) 
	{
		if(permanentBoosts.Contains(boost) || temporaryBoosts.Contains(boost)) 
		{
			return true;
		}
		
		return false;
	}
	
	/**
	 * 	Add a regular power-up to begin a game with.
	 **/ 
	public void ActivateBoost(GameBoost boost)
	{
		// Activating a boost twice still queues it once.
		if(!temporaryBoosts.Contains(boost))
			temporaryBoosts.Add(boost);
	}
	
	/**
	 * 	Removes a temporary power-up without consuming it.
	 **/ 
	public void DeactivateBoost(GameBoost boost) 
	{
		if(temporaryBoosts.Contains(boost))
			temporaryBoosts.Remove(boost);
	}

	/**
	 * 	Removes a power-up that was already played at the beginning of a game.
	 **/ 
	public void ConsumeBoost(GameBoost boost)
	{
		// Only temporary boosts are spent; a permanent boost passed here is left alone and its
		// count is not lowered.
		if(temporaryBoosts.Contains(boost)) 
		{
			BoostManager.ConsumeBoost(boost);
			temporaryBoosts.Remove(boost);
		}
	}

	/**
	 * 	Returns all the power-ups used in a game.
	 **/ 
	public static int[] GetActivatedBoosts()
	{
		List<int> list = new List<int>();
		// Without a handler, an empty array is returned.
		if(instance == null)
			return list.ToArray();
		foreach(GameBoost boost in instance.temporaryBoosts)
		{
				list.Add((int)boost);
		}
		
		return list.ToArray();
	}

	/**
	 * 	Remove all temporary power-ups.
	 **/ 
	public void ClearBoosts() 
	{
		temporaryBoosts.Clear();
	}
	
	/**
	 * 	These are the permanent power-ups that are removed and then added into the game once more.  This
	 * 	is used in the store, when more permanent power-ups are bought.  If they are wiped and remade each
	 * 	time the store is updated, this removes all resetting logic in the store.
	 **/ 
	public void RefreshPermanentBoosts()
	{
		permanentBoosts.Clear();
		loadPermanentBoosts();
	}
}
