/*
 * Holds the global game state in a static field. One rule applies: in game_scene, nothing can
 * change the state while it is WIN_BONUS_MODE.
 */
using UnityEngine;

public class GameStateContainer {

    private static GameState internalCurrentState;

    public static GameState currentState
	{
		get
		{
			return internalCurrentState;
		}
		set
		{
			// While game_scene is loaded, WIN_BONUS_MODE cannot be left through this setter. Every
			// assignment is dropped silently.
			if (Application.loadedLevelName == "game_scene" && internalCurrentState == GameState.WIN_BONUS_MODE)
			{
				return;
			}
			
			internalCurrentState = value;	
		}
	}

	public static void SetState(GameState state)
	{
		return;
	}
	
	/// <summary>
	/// Returns true when the current state matches any entry. An empty array gives false, and a
	/// null array throws NullReferenceException in the foreach.
	/// </summary>
	public static bool IsAnyOf(GameState[] states)
	{
		foreach(GameState state in states)
		{
			if (state == internalCurrentState)
			{
				return true;
			}
		}
		
		return false;
	}
}
