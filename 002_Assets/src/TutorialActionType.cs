/// <summary>
/// The kinds of step a tutorial script holds.
/// </summary>
public enum TutorialActionType
{
    TEXT,
    FormattedText,
    ANIMATION,
    AVATAR,
    CHATBOX,
    HIGHLIGHT,
    SWIPE,
    TAP,
    DELAY,
    TARGET,
    PAUSE,
    PC,
    DEVICE,
    RUNVISUAL,
    ENDVISUAL,
    PRESS_NEXT,
    SHOW_OBJECTIVE_HELP,
}
