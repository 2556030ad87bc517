namespace Assets.Cysavan.AdventureFramework.TooltipPopup
{
    /// <summary>
    /// History entry for an open tooltip; going back sets CancelPopup.
    /// </summary>
    public class TooltipPopupNavigation : INavigator
    {
        public bool IsNavigating { get; set; }

        public void Navigate()
        {
        }

        //Going back closes the open tooltip popup.
        public void NavigateBack()
        {
            TooltipPopup.CancelPopup = true;
        }
    }
}
