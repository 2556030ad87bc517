/*
 * When lives are below the maximum, a tap on the refill button plays a quick shrink-and-restore
 * scale tween and then pushes the no-lives popup onto the navigation history.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LifeRefill : MonoBehaviour
{

	public NoLivesGUI NoLivesPopup;
	public GameObject TweenObject;

	public void OpenRefill()
	{
		if (LifeManager.Instance.Lives < LifeManager.Instance.maxLives)
		{
			StartCoroutine(ClickEffect("popup"));
		}
	}

	private IEnumerator ClickEffect(string type)
	{
		// Scales to 80% over 0.1 s, then back to full size over 0.1 s. The action waits a further
		// 0.2 s so the bounce finishes before it runs.
		TweenScale t = TweenScale.Begin(TweenObject, 0.1f, Vector3.one * 0.8f);
		t.method = UITweener.Method.Linear;
		yield return new WaitForSeconds(0.1f);
		t = TweenScale.Begin(TweenObject, 0.1f, Vector3.one);
		t.method = UITweener.Method.Linear;
		yield return new WaitForSeconds(0.2f);
		switch(type)
		{
			case "popup":
				NavigateNoLives navigator = new NavigateNoLives(NoLivesPopup);
				History.Instance.PushHistory(navigator);
				break;
			
			case "tab":
				GoToRightTab();
				break;
		}
	}

	private void OpenShopTab()
	{
		StartCoroutine(ClickEffect("tab"));
	}
	private void GoToRightTab()
	{
		// Finds the shop tab by the object name Tab3 and passes it to a ShopGUI on this object's
		// root; it returns quietly if either one is missing.
		GameObject go = GameObject.Find("Tab3");
		if(go != null)
		{
			ShopTab tab = go.GetComponentInChildren<ShopTab>();
			if(tab == null)
			{
				return;
			}
			ShopGUI shopGUI = transform.root.GetComponent<ShopGUI>();
			if(shopGUI != null)
			{
				shopGUI.TabWasClicked(tab);
			}
		}
	}
}
