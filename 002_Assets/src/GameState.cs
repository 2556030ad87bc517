/// <summary>
/// The app-wide state held by GameStateContainer; the first value is the state at start.
/// </summary>
public enum GameState
{
    RUNNING,
    RUNNING_CHECKFORSLOWMO,
    RUNNING_CHECKFORSLOWMO_SPECIAL,
    RUNNING_SLOWMO,
    RUNNING_SLOWMO_SPECIAL,
    PAUSE,
    PAUSED,
    TUTORIAL_RUNNING,
    TUTORIAL_RUNNING_SWIPE,
    IN_MENU,
    LOCATIONMAP,
    WIN,
    WIN_BONUS_MODE,
    LOSE,
}
