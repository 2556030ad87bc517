/*
 * Holds one product tile in the shop grid. Set fills in the icon, wrapped description, name and
 * price, and Show and Remove animate the tile in and out. A purchase runs through Buy, which asks
 * ShopManager and, on success, plays ItemBought. ItemBought raises ShopGUI.isChanging and blocks
 * dragging until the cloned bought popup is destroyed, then greys the tile out for unique
 * products. A coin shortfall opens the coin window with this tile, and OnCoinsPurchased starts Buy
 * again.
 */
using System.Collections;

using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.Shop;

using UnityEngine;

/// <summary>
/// Shopitems will be instantiated at runtime, using this component to remove and add items
/// </summary>
public class ShopItemContainer : SweetMonoBehaviour, ICoinWindowListener
{
	public GameObject itemBoughtFlash;

	public IProduct item;
	public UISprite IconContainer;
	public TextMesh description;
	public TextMesh cost;
	public TextMesh nameText;

	private ShopGUI shopGUI;

	//ugly hotfix for button double press
	static float nextPress = 0;

	public int charCap = 20;

	/// <summary>
	/// Set the specified ShopItem
	/// </summary>
	public void Set(IProduct item)
	{
		this.item = item;

		if(item.IconPath != null)
		{
			if(!item.IconIsResource)
			{
				IconContainer.spriteName = item.IconPath;
			}
			else
			{
				// Resource icons are prefabs, instantiated as children at the sprite's position.
				GameObject goIcon = (GameObject)Instantiate(Resources.Load(item.IconPath));
				goIcon.transform.parent = transform;
				goIcon.transform.position = IconContainer.transform.position;
				goIcon.transform.localScale = Vector3.one * 1500;
			}
		}

		
		if(item.Description != null)
		{
			SetDescriptionText(TextResource.GetString(item.Description));
		}
		nameText.text = TextResource.GetString(item.Name);
		cost.text = string.Empty + item.Cost;
	}

	private void Start()
	{
		shopGUI = transform.root.GetComponent<ShopGUI>();
	}

	/// <summary>
	/// Greies out this container
	/// </summary>
	public void GreyOut()
	{
		foreach(UISprite sprite in GetComponentsInChildren<UISprite>())
		{
			sprite.color = new Color(141f/255f, 141f/255f, 236f/255f, 255f/255f);
		}
		
		GetComponentInChildren<UIButtonMessage>().gameObject.SetActive(false);
		SetDescriptionText(TextResource.GetString("shop.alreadyPurchasedApparel"));

		cost.text = string.Empty + 0;
		GameObject object_BuyBtn = gameObject.FindChildByName("BuyBtn");
		if(object_BuyBtn != null)
		{
			object_BuyBtn.SetActive(false);
		}
	}

	private void SetDescriptionText(string t)
	{
		description.text = string.Empty;

		// Greedy word wrap. Word lengths are summed without spaces, and the pending words are
		// flushed as a line when the next word would push the total past charCap. Example: with
		// charCap 20 and words of 2, 10 and 10 letters, the third word makes 22, so the first two
		// are written, a newline is added, and the last word follows. Each word gets a trailing
		// space, and empty text yields a single space.
		string[] entries = t.Split(' ');
	
		int cLen = 0;
		int lastIndex = 0;

		for(int c = 0; c < entries.Length; c++)
		{
			if(cLen + entries[c].Length > charCap)
			{
				for(int n = lastIndex; n < c; n++)
				{
					description.text += entries[n] + " ";
					lastIndex = c;
					cLen = 0;
				}
				
				description.text += "\n";
			}
			
			if(c == entries.Length - 1)
			{
				for(int n = lastIndex; n <= c; n++)
				{
					description.text += entries[n] + " ";
					lastIndex = c;
					cLen = 0;
				}
			}
			
			cLen += entries[c].Length;
		}
	}

	private IEnumerator ItemBought()
	{
		shopGUI.isChanging = true;

		yield return new WaitForSeconds(0.2f);

		Vector3 baseScale = transform.localScale;

		float t = 0;
		
		shopGUI.ToggleDrag(false);

		while(t < 1)
		{
			yield return null;
			t += Time.deltaTime * 3;
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);
		}

		((GameObject)Instantiate(itemBoughtFlash, transform.position, Quaternion.identity)).SetActive(true);

		GameObject go = (GameObject)Instantiate(shopGUI.itemBoughtContainer);
		go.transform.parent = transform.parent;
		go.transform.position = transform.position;
		go.SetActive(true);
		
		if(item.IconIsResource)
		{
			go.GetComponentInChildren<UISprite>().spriteName = "Icon_BG_Empty";
			GameObject goIcon = (GameObject)Instantiate(Resources.Load(item.IconPath));
			goIcon.transform.parent = go.transform;
			goIcon.transform.localScale = Vector3.one * 2500;
			goIcon.transform.localPosition = Vector3.zero;
		}
		else
		{
			go.GetComponentInChildren<UISprite>().spriteName = item.IconPath;
		}
		
		go.GetComponentInChildren<TextMesh>().text = TextResource.GetString("shop.itemBought") + nameText.text + "!";

		// Waits until the popup clone is destroyed, since a destroyed GameObject converts to
		// false.
		while(go)
		{
			yield return null;
		}

		t = 0;
		shopGUI.ToggleDrag(true);
		
		if(item.IsUnique)
		{
			GreyOut();
		}

		while(t < 1)
		{
			yield return null;
			t += Time.deltaTime * 3;
			transform.localScale = Vector3.Lerp(transform.localScale, baseScale, t);
		}

		transform.localScale = baseScale;

		shopGUI.isChanging = false;
	}

	/// <summary>
	/// Removes and destroys this instance.
	/// </summary>
	public IEnumerator Remove()
	{
		// Detaching first keeps grid.Reposition from placing this tile and ends any running Show
		// loop, which checks for a parent.
		transform.parent = null;

		float t = 0;
		while(t < 1)
		{
			yield return null;
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);
			t += Time.deltaTime * 10;
		}
		Destroy(gameObject);
	}

	public IEnumerator Show()
	{
		Vector3 targetScale = transform.localScale;

		transform.localScale = Vector3.zero;
		float t = 0;

		yield return null;

		while(t < 1 && transform.parent != null)
		{
			yield return null;
			transform.localScale = Vector3.Lerp(transform.localScale, targetScale, t);
			t += Time.deltaTime * 5;
		}
		transform.localScale = targetScale;

	}

	/// <summary>
	/// Buy this item
	/// </summary>
	private IEnumerator Buy()
	{
		yield return null;

		// nextPress is static, so after a successful purchase every tile ignores Buy for three
		// seconds.
		if(Time.time < nextPress)
		{
			yield break;
		}

		// Looks ShopGUI up here in case Start has not assigned it yet.
		if(shopGUI == null)
		{
			shopGUI = transform.root.GetComponent<ShopGUI>();
		}

		ShopManager.PurchaseOutcome result = ShopManager.Instance.TryBuyItems(item);

		switch(result)
		{
		case ShopManager.PurchaseOutcome.SUCCESS:
			shopGUI.PlayAnimations("Happy", "Happy3");
			nextPress = Time.time + 3;
			
			// Compares ItemID with the ProductID value cast to int, so this relies on those enum
			// numbers equaling the ItemIDs set in ProductFactory (34 and 30).
			if(item.ItemID == (int)ProductID.Consumable_FullLives)
			{
				LifeManager.AddLife(LifeManager.Instance.maxLives, false);
			}
			else if(item.ItemID == (int)ProductID.Consumable_Lives)
			{
				LifeManager.AddLife(1, false);
			}
			yield return StartCoroutine(ItemBought());
			break;
		case ShopManager.PurchaseOutcome.ERROR:
		default:
			break;
		// Passes this tile to the coin window so that OnCoinsPurchased can retry the purchase.
		case ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS:
			shopGUI.ShowCoinWindow(this);
			break;
		}
	}

	public void OnCoinsPurchased()
	{
		StartCoroutine(Buy());
	}
}
