/*
 * Coin shop popup. Open builds up to five pack buttons from the store front and shows either a
 * general notice or how many coins a chosen item still needs. A tap on a pack runs the Buy
 * coroutine, which calls ShopManager and waits until the static success or fail handler sets
 * purchaseDone. When the new balance covers the pending item, CloseDelayed waits for the
 * confirmation animation to be destroyed, then tells the listener and pops the navigation history.
 * The handlers are attached in Start and detached in OnDestroy.
 */
using System.Collections.Generic;
using System.Collections;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.AdventureFramework.NotificationPopup;
using Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems;
using Assets.Cysavan.AdventureFramework.Store;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.Shop;
using UnityEngine;

public class CoinWindow : SweetMonoBehaviour
{
    public GameObject BoughtCoinsAnimation;
    public GameObject CoinsNotice;
    public GameObject CoinsNoticeIcon3D;
    public UISprite CoinsNoticeSprite;
    public TextMesh CoinsNoticeText;
    public GameObject alphaObject;
    public GameObject scaleObject;
    public GameObject frameParent;
    public GameObject framePrefab;
    public GameObject CoinsHolder;

    /// <summary>
    /// Local positions of the pack slots, one per button, indexed in the same order as the sorted
    /// packs.
    /// </summary>
    readonly List<Vector3> frameCoords = new List<Vector3>()
    {
        new Vector3(0, -98, 0),
        new Vector3(0, -364, 0),
        new Vector3(0, -618, 0),
        new Vector3(0, -875, 0),
        new Vector3(0, -1132, 0)
    };

    private bool didBuy = false;

    private IProduct item;
    private ICoinWindowListener listener;
    private bool purchaseDone = false;
    private bool purchaseInProgress = false;

    /// <summary>
    /// Keyed by coin amount, so the packs come out smallest first. Two packs with the same amount
    /// make Add throw.
    /// </summary>
    private SortedList<int, CoinPack> coinPacks = new SortedList<int, CoinPack>();

    bool buttonsSetup = false;
    GameObject coinsHolderGO;

    public void Start()
    {
        // These are static events, so the matching removal in OnDestroy is what stops a destroyed
        // window from still receiving them.
        ShopManager.OnCoinsPurchaseSuccess += OnCoinPurchaseSuccess;
        ShopManager.OnCoinsPurchaseFail += OnCoinPurchaseFail;
    }

    private void CreateButtons()
    {
        foreach (var i in StoreFront.CoinPacks)
        {
            coinPacks.Add(i.CoinAmount, i);
        }

        // Only the first five packs get a button, which matches the five entries in frameCoords.
        // With seven packs, the two largest are not shown.
        for (var i = 0; i < Mathf.Min(coinPacks.Count, 5); i++)
        {
            var container = NGUITools.AddChild(frameParent, framePrefab).GetComponent<CoinPackContainer>();
            container.transform.localPosition = frameCoords[i];
            container.coinWindow = this;
            container.coins = coinPacks.Values[i].CoinAmount;
            container.cost = coinPacks.Values[i].Price;
            container.formattedPrice = coinPacks.Values[i].FormattedPrice;
            container.Setup();
        }

        buttonsSetup = true;
    }

    /// <summary>
    /// Go is the coin holder whose collider ClosePopup turns back on. Item and listener are kept
    /// only when an item is given.
    /// </summary>
    public void Open(IProduct item = null, ICoinWindowListener listener = null, GameObject go = null)
    {
        if(go != null) {
            coinsHolderGO = go;
        }

        if (!buttonsSetup)
        {
            CreateButtons();
        }

        // Authentication is tried only when there is a network. On success, OnUserAuthenticated
        // refreshes the product list.
        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated && Application.internetReachability != NetworkReachability.NotReachable)
        {
            AdventureFrameworkGrandWizard.Instance.AuthenticateUser(OnUserAuthenticated, null);
        }

        GameStateContainer.currentState = GameState.PAUSED;

        purchaseDone = false;
        purchaseInProgress = false;

        // For an item, the notice shows the missing coins, and the icon is either a loaded 3D
        // resource or an atlas sprite, never both.
        if (item != null)
        {
            this.listener = listener;
            this.item = item;

            UpdateCoinsNoticeForItem();

            if (item.IconIsResource)
            {
                CoinsNoticeSprite.gameObject.SetActive(false);
                CoinsNoticeIcon3D.SetActive(true);
                Setup3DIcon(item.IconPath);
            }
            else
            {
                CoinsNoticeSprite.spriteName = item.IconPath;

                CoinsNoticeSprite.gameObject.SetActive(true);
                CoinsNoticeIcon3D.SetActive(false);
            }
        }
        else
        {
            CoinsNoticeIcon3D.SetActive(false);
            CoinsNoticeSprite.gameObject.SetActive(false);
            CoinsNoticeText.text = TextResource.GetString("coinWindow.information");
        }

        var t = TweenScale.Begin(scaleObject, 0.6f, Vector3.one);
        t.method = UITweener.Method.BounceIn;
        TweenAlpha.Begin(alphaObject, 0.3f, 0.85f);
        var t1 = TweenScale.Begin(CoinsHolder, 0.6f, new Vector3(0.85f,0.85f,0.85f));
        t1.method = UITweener.Method.BounceIn;
        didBuy = false;
        purchaseDone = false;
        // The window still opens when purchasing is unavailable; an error popup is shown over it.
        if (!ShopManager.CanPurchase())
        {
            NotificationPopupManager.Show(new CoinPurchaseError());
        }
    }

    public void Close()
    {
        History.Instance.PopHistory();
    }

    public void ClosePopup()
    {
        // Re-enables the coin holder's collider that was given to Open.
        if(coinsHolderGO != null) {
            coinsHolderGO.collider.enabled = true;
        }
        
        item = null;
        TweenAlpha.Begin(alphaObject, 0.2f, 0.0f);
        var t = TweenScale.Begin(scaleObject, 0.3f, Vector3.zero);
        t.method = UITweener.Method.EaseIn;
        CoinsHolder.transform.localScale = Vector3.zero;
        purchaseInProgress = false;
        if(!didBuy)
        {
                MetricsManager.ShopCoinWindow(Application.loadedLevelName, 0, false);
        }
        
        // Outside the game scene the game is unpaused on close; inside it the pause state is left
        // as it is.
        if (Application.loadedLevelName != "game_scene")
        {
            GameStateContainer.currentState = GameState.RUNNING;
        }
    }

    /// <summary>
    /// Stops a second success event from starting another close while one is still waiting.
    /// </summary>
    bool isClosing = false;
    public IEnumerator CloseDelayed(GameObject go)
    {
        if (isClosing) yield break;
        isClosing = true;
        // Unity's null check makes a destroyed object count as false, so this loop ends once
        // BoughtCoinsAnimation destroys itself.
        while (go)
        {
            yield return null;
        }

        // The listener is the one Open stored with the item; this is what lets ConfirmPopup retry
        // the item purchase.
        listener.OnCoinsPurchased();
        isClosing = false;
        History.Instance.PopHistory();
    }

    int currentPurchaseAmount;
    GameObject confirm = null;
    /// <summary>
    /// Cost is passed in by the pack button but not read here.
    /// </summary>
    public IEnumerator Buy(int amount, double cost)
    {
        // A second tap while a purchase runs is ignored.
        if (purchaseInProgress) yield break;

        purchaseInProgress = true;
        purchaseDone = false;
        // OnCoinPurchaseSuccess reads this to show the bought amount.
        currentPurchaseAmount = amount;
        ShopManager.PurchaseCoins(amount);
        purchaseInProgress = true;

        // Waits frame by frame until the success or fail handler sets purchaseDone.
        while (!purchaseDone)
        {
            yield return null;
        }

        if (item != null && listener != null && UserPrefs.GetInt("Coins", 0) >= item.Cost)
        {
            UpdateCoinsNoticeForItem();
        }
        else if (item != null)
        {
            UpdateCoinsNoticeForItem();
            purchaseInProgress = false;
            purchaseDone = false;
        }
        purchaseInProgress = false;
    }

    /// <summary>
    /// Clamped at zero. For an item costing 300 with 120 coins saved the notice asks for 180, and
    /// with 400 saved it asks for 0.
    /// </summary>
    private void UpdateCoinsNoticeForItem()
    {
        int coinsNeeded = Mathf.Max(0, item.Cost - UserPrefs.GetInt("Coins", 0));
        CoinsNoticeText.text = TextResource.GetStringFormat("coinWindow.needCoins", coinsNeeded);
        CoinsNotice.SetActive(true);
    }

    /// <summary>
    /// The icon is renamed "Icon" so the next call finds it and removes it before loading the new
    /// one.
    /// </summary>
    private void Setup3DIcon(string resourceString)
    {
        Transform t = CoinsNoticeIcon3D.transform.Find("Icon");
        
        if(t)
        {
            Destroy(t.gameObject);
        }

        var newIcon = (GameObject)Instantiate(Resources.Load(resourceString));
        newIcon.name = "Icon";
        newIcon.transform.parent = CoinsNoticeIcon3D.transform;
        newIcon.transform.localPosition = new Vector3(-2.5f,32.0f,0.0f);
        // Places and scales the loaded model by fixed local values under the 3D icon holder.
        newIcon.transform.localScale = new Vector3(910.0f,910.0f,910.0f);
        CoinsNoticeIcon3D.SetActive(true);
    }

    private void OnCoinPurchaseSuccess()
    {
        // Only one confirmation animation is spawned while one still exists.
        if (!purchaseDone && !confirm)
        {
            confirm = (GameObject)Instantiate(BoughtCoinsAnimation);
            confirm.GetComponent<BoughtCoinsAnimation>().Enable(currentPurchaseAmount);
        }
        purchaseDone = true;
        // Closes only when the stored item is now affordable. Otherwise the window stays open and
        // Buy refreshes the notice.
        if (item != null && UserPrefs.GetInt("Coins", 0) >= item.Cost)
        {
            StartCoroutine(CloseDelayed(confirm));
        }
    }

    private void OnCoinPurchaseFail()
    {
        // Setting purchaseDone here also ends the wait in Buy, so a failed purchase does not leave
        // the coroutine hanging.
        purchaseDone = true;
        purchaseInProgress = false;
    }

    private void OnDestroy()
    {
        ShopManager.OnCoinsPurchaseSuccess -= OnCoinPurchaseSuccess;
        ShopManager.OnCoinsPurchaseFail -= OnCoinPurchaseFail;
    }
    /// <summary>
    /// Called back after the sign-in that Open started.
    /// </summary>
    private void OnUserAuthenticated(object sender, UserAuthenticatedEventArgs e)
    {
        ShopManager.RefreshProductList();
    }
}
