/// <summary>
/// Base for tutorial aids identified by Name and driven by Init and End; TutorialAction pairs an
/// action type with string data.
/// </summary>
public abstract class VisualTutorialAid : SweetMonoBehaviour
{
	public abstract string Name
	{
        get;
	}
	
	public abstract void Init();
	public abstract void End();
}

public class TutorialAction
{
	public TutorialActionType Type;
	public string Data;
	
	public TutorialAction(TutorialActionType type, string data)
	{
		Type = type;
		Data = data;
	}
}
