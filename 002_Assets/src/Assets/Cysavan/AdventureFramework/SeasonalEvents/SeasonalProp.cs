/*
 * Implements ISeasonal by activating or deactivating its whole GameObject when the season check
 * decides.
 */
namespace Assets.Cysavan.AdventureFramework.SeasonalEvents
{
    public class SeasonalProp : SweetMonoBehaviour, ISeasonal
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
