/*
 * Routes popup requests to one shared NotificationPopupView through History. On the loadScreen
 * scene requests are stacked; each Update call elsewhere shows one, newest first. Update is
 * static, so an outside caller must drive it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Cysavan.AdventureFramework.NotificationPopup
{
	public class NotificationPopupManager
    {
		static Stack<INotificationPopup> quedPopups = new Stack<INotificationPopup>();
		
		public static void Show(INotificationPopup template)
		{
			if(Application.loadedLevelName == "loadScreen")
			{
				quedPopups.Push(template);
				return;
			}
				
			// The view is created lazily from the NotificationPopup resource and is reused for
			// every later popup.
			if (popupObject == null)
			{
				GameObject notificationPopupTemplate = Resources.Load("NotificationPopup") as GameObject;
		        GameObject popup = Object.Instantiate(notificationPopupTemplate) as GameObject;
		        popupObject = popup.GetComponent<NotificationPopupView>();
			}
			
            NavigateNotificationPopup nav = new NavigateNotificationPopup(popupObject, template);
            History.Instance.PushHistory(nav);
        }
		
        private static NotificationPopupView popupObject;
		public static void Update()
		{
			if(Application.loadedLevelName == "loadScreen")
				return;
			
			if(quedPopups.Count > 0)
			{
				INotificationPopup template = quedPopups.Pop();
				Show(template);
			}
		}
    }
}
