/*
 * Drives the shop screen. On start it clones one item template per catalog product into a grid,
 * ordered clothes, boosters, lives, flower dust, then records where each tab's category begins.
 * From then on, scrolling the panel highlights the matching tab, and tapping a tab springs the
 * panel to that category. The isChanging flag, raised during layout and during a purchase
 * animation in ShopItemContainer, makes tab and coin-window requests return early. Popups open by
 * pushing navigation entries onto History, and leaving fades out while the previous scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.Shop;

/// <summary>
/// Shop gui.
/// </summary>
public class ShopGUI : SweetMonoBehaviour {
	
	public static int previousScene = 2;
	public ShopTab initalTab;
	[NonSerialized]
	public ShopTab selectedTab;

	public GameObject itemContainer;
	public GameObject itemBoughtContainer;
	public ShopHeader header;
	public UIDraggablePanel draggableParent;

	private UIGrid grid;
	public GameObject coinWindow;
	public GameObject noLivesPopup;

	private float highestSnap = 366;
	private float gridCellHeight = 680;
	private Vector3 itemContainerLocalScale = new Vector3(1.16f, 1.25f, 1);
	private float gridOffset = -80;
	
	/// <summary>
	/// Each key is the negated local y of a category's topmost container, i.e. the panel offset
	/// where that category starts. The list stays null until Start finishes, which keeps Update
	/// idle until then.
	/// </summary>
	private SortedList<float, ShopTab> positionsForTabs;

	private List<IProduct> items;

	private Avatar avatar;
	private Animator owlAnimator;

	/// <summary>
	/// True while RepositionItems lays items out or a ShopItemContainer plays its bought animation;
	/// tab clicks and coin-window requests are ignored meanwhile.
	/// </summary>
	[NonSerialized]
	public bool isChanging;//ugly

	private IEnumerator Start () {
		FadeManager.FadeIn(1.3f);

		items = ProductFactory.GetAllItems();

		TargetFramerateHelper.DetermineCurrentFramerate();
		ShopManager.Init();

		itemContainer.SetActive(false);
		itemBoughtContainer.SetActive(false);

		grid = GetComponentInChildren<UIGrid>();
		grid.cellHeight = gridCellHeight;
		grid.transform.localPosition += Vector3.right * gridOffset;//ugly hotfix

		avatar = GetComponentInChildren<Avatar>();
		owlAnimator = GetComponentInChildren<Animator>();

		SetSelectedTab(initalTab);
		header.SetText(initalTab.category);

		// Tab offsets are read only after this coroutine ends, because containers reach their grid
		// positions through the Reposition calls inside it.
		yield return StartCoroutine(RepositionItems(AllProducts()));

		positionsForTabs = new SortedList<float, ShopTab>();

		// Two categories starting at the same offset produce equal keys, and only the first is
		// kept, since SortedList.Add throws on a duplicate key.
		foreach(ShopTab tab in GetComponentsInChildren<ShopTab>())
		{
			float pos = -GetHighestContainerOfCategory(tab.category).transform.localPosition.y;
			
			if(!positionsForTabs.ContainsKey(pos))
			{
				positionsForTabs.Add(pos, tab);
			}
		}
	}

	private void Update()
	{
		// Skips tracking while a SpringPanel is moving the panel, so the highlight set by a tab
		// click isn't overwritten mid-scroll.
		if(positionsForTabs == null || (draggableParent.GetComponent<SpringPanel>() && draggableParent.GetComponent<SpringPanel>().enabled))
		{
			return;
		}

		if(header.transform.localScale == Vector3.zero)
		{
			if(draggableParent.transform.localPosition.y > (highestSnap + 20))
			{
				header.SetText(selectedTab.category);
			}
		}
		
		//trial adjustment, this will correctly switch tabs once they pass the halfpoint of the grid
		float pos = draggableParent.transform.localPosition.y + grid.cellHeight / 2;
		// Picks the greatest key below the panel offset plus half a cell. Example: with keys 0,
		// 680 and 2040, cellHeight 680 and panel y 500, pos is 840, so key 680 wins. lastPos
		// starts at 0, so when no positive key qualifies, the lookup relies on a tab stored under
		// key 0.
		float lastPos = 0;
		for(int c = 0; c < positionsForTabs.Count; c ++)
		{
			float currentKey = positionsForTabs.Keys[c];

			if(currentKey < pos && currentKey > lastPos)
			{
				lastPos = currentKey;
			}
		}
		
		ShopTab tabByPos = positionsForTabs[lastPos];
		SetSelectedTab(tabByPos);
	}

	public void TabWasClicked(ShopTab tab)
	{
		if(isChanging == true)
		{
			return;
		}

		ScrollToHighestOfCategory(tab.category);
		
		SetSelectedTab(tab);

		header.SetText(tab.category);
	}

	/// <summary>
	/// Sets the selected tab.
	/// </summary>
	/// <param name="tab">Tab.</param>
	private void SetSelectedTab(ShopTab tab)
	{
		if(tab == selectedTab)
		{
			return;
		}
		if(selectedTab != null && selectedTab != tab)
		{
			selectedTab.SetSelected(false);
		}
		selectedTab = tab;
		selectedTab.SetSelected(true);
	}

	public void ShowCoinWindow(GameObject button)
	{
		if(isChanging == true)
		{
			return;
		}

		if(button)
		{
			button.collider.enabled = false;

			NavigateCoinWindow nCW = new NavigateCoinWindow(coinWindow.GetComponent<CoinWindow>(), null, null, button);
			History.Instance.PushHistory(nCW);
		}
		else
		{
			NavigateCoinWindow nCW = new NavigateCoinWindow(coinWindow.GetComponent<CoinWindow>(), null, null, null);
			History.Instance.PushHistory(nCW);
		}
	}

	public void ShowCoinWindow(ShopItemContainer itemContainer)
	{
		if(isChanging == true)
		{
			return;
		}
		
		if(itemContainer != null)
		{
			NavigateCoinWindow nCW = new NavigateCoinWindow(coinWindow.GetComponent<CoinWindow>(), itemContainer.item, itemContainer, null);
			History.Instance.PushHistory(nCW);
		}
		else
		{
			NavigateCoinWindow nCW = new NavigateCoinWindow(coinWindow.GetComponent<CoinWindow>(), null, null, null);
			History.Instance.PushHistory(nCW);
		}
	}

	public void BackToPreviousScene(GameObject button)
	{
		if(button != null)
		{
			button.collider.enabled = false;
		}
		StartCoroutine(BackToPreviousSceneCoroutine());
	}

	private IEnumerator BackToPreviousSceneCoroutine()
	{
		bool hasPro = true;
		FadeManager.FadeOut(0.15f);

		// Scene activation is held back until the fade-out ends, so the new scene doesn't appear
		// mid-fade while loading continues in the background.
		AsyncOperation load = Application.LoadLevelAsync(previousScene);

		if (hasPro)
			load.allowSceneActivation = false;
		
		while(FadeManager.IsFadingOut)
		{
			yield return null;
		}

		if (hasPro)
			load.allowSceneActivation = true;
	}

	/// <summary>
	/// This will fade out the old items and fade in new ones to comply with the selected tab
	/// </summary>
	private IEnumerator RepositionItems(List<Product> items)
	{
		isChanging = true;

		yield return new WaitForSeconds(0.3f);

		foreach(Product si in items)
		{
			GameObject go = (GameObject)Instantiate(itemContainer);
			go.SetActive(true);
			
			ShopItemContainer container = go.GetComponent<ShopItemContainer>();
			container.Set(si);
			go.transform.parent = grid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = itemContainerLocalScale;
			
			StartCoroutine(container.Show());

			if(si.IsUnique && si.IsAlreadyPurchased())
			{
				container.GreyOut();
			}
		}

		// For about half a second (t grows by twice the frame time), the panel is nudged and the
		// grid is laid out again each frame, which settles the new children into place.
		float t = 0;
		while(t < 1)
		{
			draggableParent.Scroll(0.02f);
			yield return null;
			grid.Reposition();
			t += Time.deltaTime * 2;
		}

		isChanging = false;
	}

	private List<Product> GetProductsFromCategory(ShopItemCategory category)
	{
		// The combined category returns every grouped product, clothes included, instead of
		// filtering by Category.
		if(category == ShopItemCategory.BOOSTERS_LIFES_FD)
		{
			return AllProducts();
		}
		
		List<Product> l = new List<Product>();
		
		foreach(Product si in items)
		{
			if(si.Category == (int)category)
			{
				l.Add(si);
			}
		}
		
		return l;
	}

	/// <summary>
	/// This order is the display order in the grid and therefore the order of the tab offsets;
	/// products whose Category matches none of the four are left out.
	/// </summary>
	private List<Product> AllProducts()
	{
		List<Product> l = new List<Product>();
		
		l.AddRange(GetProductsFromCategory(ShopItemCategory.CLOTHES));
		
		l.AddRange(GetProductsFromCategory(ShopItemCategory.BOOSTER));
		l.AddRange(GetProductsFromCategory(ShopItemCategory.LIFES));
		l.AddRange(GetProductsFromCategory(ShopItemCategory.FLOWER_DUST));
		
		return l;
	}

	public void PlayAnimations(string avatarAnimation, string owlAnimation)
	{
		if(avatarAnimation != null)
		{
			avatar.SetAnimation(avatarAnimation, false, true);
		}
		
		if(owlAnimation != null)
		{
			owlAnimator.SetTrigger(owlAnimation);
		}
	}

	public IEnumerator ResetGrid(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// Children are copied first because Remove detaches each container from the grid before
		// its first yield, which would change the hierarchy while it is being enumerated.
		List<Transform> children = new List<Transform>();

		foreach(Transform t in grid.transform)
		{
			children.Add(t);
		}
		
		foreach(Transform t in children)
		{
			StartCoroutine(t.GetComponent<ShopItemContainer>().Remove());
		}
		
		StartCoroutine(RepositionItems(GetProductsFromCategory(selectedTab.category)));
	}

	public void OpenRefill()
	{
		if(LifeManager.Instance.Lives < LifeManager.Instance.maxLives) 
		{
			NavigateNoLives nNL = new NavigateNoLives(noLivesPopup.GetComponent<NoLivesGUI>(), null);
			History.Instance.PushHistory(nNL);
		}
	}
	
	public void ToggleDrag(bool on)
	{
		draggableParent.enabled = on;
	}
	#region Scroll
	public void ScrollToHighestOfCategory(ShopItemCategory category)
	{
		ShopItemContainer highest = GetHighestContainerOfCategory(category);
		
		if(highest == null)
		{
			return;
		}
		
		// The target y is the container's negated local y plus half a cell, clamped to at least
		// highestSnap. Example: local y -1360 with cell 680 gives 1700; local y 0 gives 340, which
		// is raised to 366.
		SpringPanel.Begin(
			draggableParent.gameObject,
			new Vector3(0, Mathf.Clamp(-highest.transform.localPosition.y + grid.cellHeight * 0.5f, highestSnap, Mathf.Infinity), 0),
			12);
	}
	
	/// <summary>
	/// Compares world y and returns the container of that category that sits highest, or null if
	/// the category has none.
	/// </summary>
	private ShopItemContainer GetHighestContainerOfCategory(ShopItemCategory category)
	{
		ShopItemContainer[] containers = draggableParent.GetComponentsInChildren<ShopItemContainer>();
		ShopItemContainer highest = null;
		
		foreach(ShopItemContainer sic in containers)
		{
			if(sic.item.Category == (int)category)
			{
				if(highest == null || highest.transform.position.y < sic.transform.position.y)
				{
					highest = sic;
				}
			}
		}
		
		return highest;
	}
	#endregion Scroll
}
