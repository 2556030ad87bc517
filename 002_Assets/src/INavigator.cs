/// <summary>
/// One step of History: Navigate opens it, NavigateBack undoes it.
/// </summary>
public interface INavigator
{
    bool IsNavigating { get; set; }
    void Navigate();
    void NavigateBack();
}
