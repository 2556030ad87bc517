using UnityEngine;
using Assets.Cysavan.AdventureFramework.TooltipPopup;

namespace Assets.Cysavan.AdventureFramework.TooltipPopup
{
    /// <summary>
    /// Static entry point for the single reused tooltip popup.
    /// </summary>
    class TooltipPopup
    {
        //Property to determine whether or not the pop up should be cancelled.
        public static bool CancelPopup { get; set; }
        //The popup instance, created once and reused.
        private static TooltipPopupView popupObject;

        /// <summary>
        /// Pushes a navigation entry first, so going back closes the popup.
        /// </summary>
        public static TooltipPopupView Show(string title, string text) 
        {
            History.Instance.PushHistory(new TooltipPopupNavigation());
            // The prefab is loaded only once; later calls reuse the same instance.
            if (!popupObject)
            {
                popupObject = ((GameObject)Object.Instantiate(Resources.Load("TooltipPopup"))).GetComponent<TooltipPopupView>();
            }

            popupObject.Open(title, text);
            return popupObject;
        }
    }
}
