/// <summary>
/// A popup that History opens and closes.
/// </summary>
public interface IPopup
{
    void OpenPopup();
    void ClosePopup();
}
