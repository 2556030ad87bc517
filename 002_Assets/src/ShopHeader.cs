/*
 * Animates the shop's category header. SetText shrinks it, swaps in the localized title and info
 * for the category, then grows it back. Update shrinks it away whenever the panel scrolls or the
 * selected tab's category differs from the one shown, and ShopGUI shows it again once its scale
 * reaches zero.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Shop header.
/// </summary>
using Assets.Cysavan.AdventureFramework.i18n;

public class ShopHeader : SweetMonoBehaviour
{
	public TextMesh title;
	public TextMesh infoText;
	public UIDraggablePanel draggablePanel;

	private float lastShowTime;
	private ShopItemCategory currentCategroy;
	private ShopGUI shopGUI;

	private float prevPos;

	public void SetText(ShopItemCategory c)
	{ 
		StopAllCoroutines();
		StartCoroutine(DoSetText(c));
		currentCategroy = c;
	}
	
	private IEnumerator DoSetText(ShopItemCategory c)
	{
		lastShowTime = Time.time;
		yield return StartCoroutine(DoRemove(0.1f));

		// The combined category has no case here, so the previous text stays.
		switch(c)
		{
		case ShopItemCategory.CLOTHES:
			title.text = TextResource.GetString("shop.header.clothes.title");
			infoText.text = TextResource.GetString("shop.header.clothes.info");
			break;
		case ShopItemCategory.BOOSTER:
			title.text = TextResource.GetString("shop.header.boosters.title");
			infoText.text = TextResource.GetString("shop.header.boosters.info");
			break;
		case ShopItemCategory.LIFES:
			title.text = TextResource.GetString("shop.header.lifes.title");
			infoText.text = TextResource.GetString("shop.header.lifes.info");
			break;
		case ShopItemCategory.FLOWER_DUST:
			title.text = TextResource.GetString("shop.header.flowerDust.title");
			infoText.text = TextResource.GetString("shop.header.flowerDust.info");
			break;
		}

		float t = 0;
		while(t < 1)
		{
			t += Time.deltaTime;
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, t);
			yield return null;
		}
		
	}

	private IEnumerator DoRemove(float time)
	{
		float t = 0;
		while(t < 1)
		{
			// Dividing by time makes t reach 1 after about time seconds, and lerping from the
			// current scale gives an easing curve.
			t += Time.deltaTime / time;
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);
			yield return null;
		}
	}

	private void Start()
	{
		prevPos = draggablePanel.transform.localPosition.y;
		shopGUI = FindObjectOfType<ShopGUI>();
	}

	public void Update()
	{
		if((currentCategroy != shopGUI.selectedTab.category || Mathf.Abs(prevPos - draggablePanel.transform.localPosition.y) > 0.02)) 
		{
			Remove();
		}
		prevPos = draggablePanel.transform.localPosition.y;
	}
	
	public void Remove()
	{
		// Removal is ignored within one second of the last show, or while the header isn't fully
		// grown, so a freshly shown header isn't cut short.
		if(Time.time < lastShowTime + 1 || !Mathf.Approximately(1, transform.localScale.y))
		{
			return;
		}
		StopAllCoroutines();
		StartCoroutine(DoRemove(0.5f));
	}
}
