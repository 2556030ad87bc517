/*
 * Runs coin-based shop purchases through a lazily created singleton and wraps a static platform
 * store for buying coins. TryBuyItems checks the locally stored coin balance, routes the product
 * by ItemID or by the name of its ProductID value to a helper, and when that helper reports
 * success deducts the cost from the "Coins" preference. Each helper either grants the item locally
 * when there is no network or no authenticated session, or posts the auth token and item id to a
 * shop endpoint. A static callback then overwrites the coin balance with the server's value and
 * refreshes boosts, dust or avatar unlocks. Init must run before the store wrappers, since they
 * use the store it creates and subscribe to.
 */
using System;
using System.Collections;
using UnityEngine;
using Assets.Cysavan.AdventureFramework.Store;

public class ShopManager {
    private static ShopManager _instance;

    public static event ShopManagerEventHandler OnCoinsPurchaseSuccess;

    public static event ShopManagerEventHandler OnCoinsPurchaseFail;

    public static ShopManager Instance {
        get {
            // The instance is created on first access and reused after that.
            return ((ShopManager._instance == null) ? (ShopManager._instance = new ShopManager()) : ShopManager._instance);
        }
    }

    /// <summary>
    /// Returns NO_CONNECTION when the device has no network, otherwise TRANSACTION_STARTED.
    /// </summary>
    public ShopManager.TransactionState TryBuyCoins(int amount, double cost) {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            return ShopManager.TransactionState.NO_CONNECTION;
        }

        return ShopManager.TransactionState.TRANSACTION_STARTED;
    }

    public bool CheckIfCanAfford(int cost) {
        // A missing key counts as zero coins, so any positive cost fails.
        return UserPrefs.GetInt("Coins", 0) >= cost;
    }

    /// <summary>
    /// Specific consumable ids are matched first, then name prefixes; an id that matches none
    /// leaves purchased false and returns ERROR without deducting coins.
    /// </summary>
    public ShopManager.PurchaseOutcome TryBuyItems(IProduct item) {
        if (!CheckIfCanAfford(item.Cost)) {
            return ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS;
        }
        
        bool purchased = false;
        
        // The enum name drives the prefix checks below; for an id with no enum member, ToString
        // gives the number as text and no prefix matches.
        string productName = ((ProductID)item.ItemID).ToString();
        if (item.ItemID == (int)ProductID.Consumable_Lives) {
            purchased = this.tryBuyItem(ProductID.Consumable_Lives);
        }
        else if (item.ItemID == (int)ProductID.Consumable_FullLives) {
            purchased = this.tryBuyItem(ProductID.Consumable_FullLives);
        }
        else if (item.ItemID == 300 || item.ItemID == 301 || item.ItemID == 302 || item.ItemID == 303) {
            purchased = this.tryBuyItem((ProductID)item.ItemID);
        }
        else if (item.ItemID == (int)ProductID.Consumable_Extra_Moves) {
            purchased = this.tryBuyItem(ProductID.Consumable_Extra_Moves);
        }
        else if (item.ItemID == (int)ProductID.Consumable_Guide) {
            purchased = this.tryBuyItem(ProductID.Consumable_Guide);
        }
        else if (item.ItemID == (int)ProductID.Consumable_Bigbucket) {
            purchased = this.tryBuyItem(ProductID.Consumable_Bigbucket);
        }
        else if (item.ItemID == (int)ProductID.Consumable_Two_Balls) {
            purchased = this.tryBuyItem(ProductID.Consumable_Two_Balls);
        }
        else if (item.ItemID == (int)ProductID.Consumable_Two_Nuts) {
            purchased = this.tryBuyItem(ProductID.Consumable_Two_Nuts);
        }
        else if (productName.Contains("FlowerDust_")) {
            purchased = this.tryBuyFlowerDust(item);
        }
        else if (productName.Contains("Packs_")) {
            purchased = this.TryBuyBoosterPack(item);
        }
        else if (productName.Contains("AvatarBody_") || productName.Contains("AvatarHead_")) {
            purchased = this.TryBuyClothes(item);
        }
        if (purchased) {
            // Both branches deduct the cost locally, and the offline or unauthenticated branch
            // also logs the spend through LateUploadManager; online, the server callback later
            // replaces the balance with its own Coins value.
            if (Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) {
                LateUploadManager.LogEvent(LateUploadEventType.USE_COINS, item.Cost.ToString(), string.Empty);
                int coins = UserPrefs.GetInt("Coins", 0);
                // For example, a balance of 500 and a cost of 120 leaves 380.
                UserPrefs.SetInt("Coins", coins - item.Cost);
            }
            else {
                int coins = UserPrefs.GetInt("Coins", 0);
                UserPrefs.SetInt("Coins", coins - item.Cost);
            }
            AchievementManager.AchievementProgress("APurchasedItem", 100.0);
            return ShopManager.PurchaseOutcome.SUCCESS;
        }
        return ShopManager.PurchaseOutcome.ERROR;
    }

    /// <summary>
    /// Offline or unauthenticated it returns true without sending anything; online it posts and
    /// returns true at once, with the result arriving later in itemPurchased (2 retries, 3000
    /// passed as the timeout).
    /// </summary>
    private bool tryBuyItem(ProductID id) {
        Hashtable hashtable = new Hashtable(2);
        hashtable.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        hashtable.Add("ItemId", (int)id);
        if (Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) {
            return true;
        }

        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + ShopManager.baseUrl + "PurchaseItem/", hashtable) { maximumRetryCount = 2 };
        request.Send(new Action<HTTP.Request>(ShopManager.itemPurchased), 3000);
        return true;
    }
    
    /// <summary>
    /// Empty responses are ignored; otherwise the coin balance is taken from the response, and
    /// ResponseValue is read as the purchased product id.
    /// </summary>
    private static void itemPurchased(HTTP.Request request) {
        if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
            return;
        }
        JSONObject jsonobject = new JSONObject(request.response.Text);
        AdventureFrameworkGrandWizard.Instance.user.Coins = (int)jsonobject["Coins"].n;
        UserPrefs.SetInt("Coins", AdventureFrameworkGrandWizard.Instance.user.Coins);
        int productId = (int)jsonobject ["ResponseValue"].n;
        // A non-positive ResponseValue stops after the coin update.
        if (productId <= 0) {
            return;
        }
        // Only the five boost consumables refresh BoostManager; other product ids change nothing
        // beyond the coins.
        switch ((ProductID)productId) {
        case ProductID.Consumable_Extra_Moves:
        case ProductID.Consumable_Guide:
        case ProductID.Consumable_Bigbucket:
        case ProductID.Consumable_Two_Nuts:
        case ProductID.Consumable_Two_Balls:
            BoostManager.Refresh();
            break;
        }
    }

    /// <summary>
    /// Offline or unauthenticated, item.Quantity dust is added locally; online, the server's reply
    /// sets the total in dustPurchased.
    /// </summary>
    private bool tryBuyFlowerDust(IProduct item) {
        Hashtable hashtable = new Hashtable(2);
        hashtable.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        hashtable.Add("ItemId", item.ItemID);
        if (Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) {
            FlowerDustManager.Instance.ChangeTotalDust(item.Quantity);
            return true;
        }

        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + ShopManager.baseUrl + "PurchaseDust/", hashtable) { maximumRetryCount = 2 };
        request.Send(new Action<HTTP.Request>(ShopManager.dustPurchased), 3000);
        return true;
    }
    private static void dustPurchased(HTTP.Request request) {
        if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
            return;
        }
        JSONObject jsonobject = new JSONObject(request.response.Text);
        
        int total_dust = (int)jsonobject["ResponseValue"].n;
        // The server's total replaces the local dust count rather than adding to it.
        FlowerDustManager.Instance.TotalDust = total_dust;
        
        int coins = (int)jsonobject ["Coins"].n;
        AdventureFrameworkGrandWizard.Instance.user.Coins = coins;
        UserPrefs.SetInt("Coins", AdventureFrameworkGrandWizard.Instance.user.Coins);
        if (DreamMachine.CurrentMachine != null) {
            DreamMachine.CurrentMachine.ChangeDust(0);
        }
    }

    /// <summary>
    /// Offline grants fixed counts of three boosts: 1 each for small, 3 for medium, 5 for large;
    /// any other pack id returns false, which TryBuyItems reports as ERROR. Online it always
    /// returns true and boostPurchased refreshes boosts later.
    /// </summary>
    private bool TryBuyBoosterPack(IProduct item) {
        bool result = false;
        if (Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) {
            switch ((ProductID)item.ItemID) {
            case ProductID.Packs_Small:
                BoostManager.AddBoost(1, GameBoost.EXTENDED_GUIDE);
                BoostManager.AddBoost(1, GameBoost.EXTRA_MOVES);
                BoostManager.AddBoost(1, GameBoost.LARGE_BUCKET);
                result = true;
                return result;
            case ProductID.Packs_Medium:
                BoostManager.AddBoost(3, GameBoost.EXTENDED_GUIDE);
                BoostManager.AddBoost(3, GameBoost.EXTRA_MOVES);
                BoostManager.AddBoost(3, GameBoost.LARGE_BUCKET);
                result = true;
                return result;
            case ProductID.Packs_Large:
                BoostManager.AddBoost(5, GameBoost.EXTENDED_GUIDE);
                BoostManager.AddBoost(5, GameBoost.EXTRA_MOVES);
                BoostManager.AddBoost(5, GameBoost.LARGE_BUCKET);
                result = true;
                return result;
            }
        }
        else {
            Hashtable hashtable = new Hashtable(2);
            hashtable.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
            hashtable.Add("ItemId", item.ItemID);
            HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + ShopManager.baseUrl + "PurchaseItem/", hashtable) { maximumRetryCount = 2 };
            request.Send(new Action<HTTP.Request>(ShopManager.boostPurchased), 3000);
            result = true;
        }

        return result;
    }
    
    private static void boostPurchased(HTTP.Request request) {
        if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
            return;
        }

        JSONObject jsonobject = new JSONObject(request.response.Text);
        AdventureFrameworkGrandWizard.Instance.user.Coins = (int)jsonobject["Coins"].n;
        UserPrefs.SetInt("Coins", AdventureFrameworkGrandWizard.Instance.user.Coins);
        BoostManager.Refresh();
    }

    /// <summary>
    /// Splits the enum name on '_': "AvatarHead_Pirate" gives kind "AvatarHead" and outfit
    /// "Pirate", which is uppercased to "PIRATE" and looked up among the AvatarHead names to get
    /// its index.
    /// </summary>
    private bool TryBuyClothes(IProduct item) {
        char[] separator = "_".ToCharArray();
        string[] nameParts = ((ProductID)item.ItemID).ToString().Split(separator);
        string itemKind = nameParts[0];
        // Names routed here passed the "AvatarBody_" or "AvatarHead_" check, so index 1 exists.
        string outfitName = nameParts[1];
        int indexOfEnum;
        switch (itemKind) {
        case "AvatarBody":
            indexOfEnum = ShopManager.GetIndexOfEnum(Enum.GetNames(typeof(AvatarOutfit)), outfitName.ToUpper());
            if (indexOfEnum < 0) {
                return false;
            }
            // unlockItem takes (head, body, extra), so a body index goes in the second slot.
            this.unlockItem(null, indexOfEnum, null);
            break;
        case "AvatarHead":
            indexOfEnum = ShopManager.GetIndexOfEnum(Enum.GetNames(typeof(AvatarHead)), outfitName.ToUpper());
            if (indexOfEnum < 0) {
                return false;
            }
            this.unlockItem(indexOfEnum, null, null);
            break;
        case "AvatarExtra":
            indexOfEnum = ShopManager.GetIndexOfEnum(Enum.GetNames(typeof(AvatarExtra)), outfitName.ToUpper());
            if (indexOfEnum < 0) {
                return false;
            }
            break;
        default:
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Offline or unauthenticated, the enum indexes are unlocked directly; online the product for
    /// the index is posted and headPurchased or bodyPurchased unlocks after the server replies.
    /// </summary>
    private void unlockItem(int ? head, int ? body, int ? extra) {
        if (Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) {
            AvatarService.UnlockAvatar(head, body, extra);
            return;
        }

        Hashtable hashtable = new Hashtable(2);
        hashtable.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        hashtable.Add("ItemId", this.getByAvatarId(head, body).ItemID);
        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + ShopManager.baseUrl + "PurchaseItem/", hashtable) { maximumRetryCount = 2 };
        if (head != null) {
            request.Send(new Action<HTTP.Request>(ShopManager.headPurchased), 3000);
        }

        if (body != null) {
            request.Send(new Action<HTTP.Request>(ShopManager.bodyPurchased), 3000);
        }
    }

    /// <summary>
    /// Maps an avatar enum index back to its shop product, checking head before body; an index with
    /// no listed product gives null.
    /// </summary>
    private IProduct getByAvatarId(int? head, int? body) {
        if (head != null) {
            if (head.Value == (int)AvatarHead.PIRATE) {
                return ProductFactory.GetShopItem(ProductID.AvatarHead_Pirate);
            }
            if (head.Value == (int)AvatarHead.SURFER) {
                return ProductFactory.GetShopItem(ProductID.AvatarHead_Surfer);
            }
            if (head.Value == (int)AvatarHead.FIFTYS) {
                return ProductFactory.GetShopItem(ProductID.AvatarHead_Fiftys);
            }
            if (head.Value == (int)AvatarHead.CAT) {
                return ProductFactory.GetShopItem(ProductID.AvatarHead_Cat);
            }
        }
        if (body != null) {
            if (body.Value == (int)AvatarOutfit.PIRATE) {
                return ProductFactory.GetShopItem(ProductID.AvatarBody_Pirate);
            }
            if (body.Value == (int)AvatarOutfit.SURFER) {
                return ProductFactory.GetShopItem(ProductID.AvatarBody_Surfer);
            }
            if (body.Value == (int)AvatarOutfit.FIFTYS) {
                return ProductFactory.GetShopItem(ProductID.AvatarBody_Fiftys);
            }
            if (body.Value == (int)AvatarOutfit.CAT) {
                return ProductFactory.GetShopItem(ProductID.AvatarBody_Cat);
            }
        }
        return null;
    }

    private static void bodyPurchased(HTTP.Request request) {
        if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
            return;
        }
        JSONObject jsonobject = new JSONObject(request.response.Text);
        int coins = (int)jsonobject ["Coins"].n;
        int body = (int)jsonobject ["ResponseValue"].n;
        ShopManager.avatarPurchased(coins, null, new int? (body), null);
    }
    
    private static void headPurchased(HTTP.Request request) {
        if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
            return;
        }
        JSONObject jsonobject = new JSONObject(request.response.Text);
        int coins = (int)jsonobject ["Coins"].n;
        int head = (int)jsonobject ["ResponseValue"].n;
        ShopManager.avatarPurchased(coins, new int? (head), null, null);
    }
    
    /// <summary>
    /// Stores the server's coin count, then swaps each returned product id for that product's
    /// Quantity before unlocking, so AvatarService receives Quantity values here rather than the
    /// enum indexes used by unlockItem's offline path.
    /// </summary>
    private static void avatarPurchased(int coins, int? head, int? body, int? extra) {
        AdventureFrameworkGrandWizard.Instance.user.Coins = coins;
        UserPrefs.SetInt("Coins", AdventureFrameworkGrandWizard.Instance.user.Coins);
        if (head != null) {
            head = new int?(ProductFactory.GetShopItem((ProductID)head.Value).Quantity);
        }

        if (body != null) {
            body = new int?(ProductFactory.GetShopItem((ProductID)body.Value).Quantity);
        }

        if (extra != null) {
            extra = new int?(ProductFactory.GetShopItem((ProductID)extra.Value).Quantity);
        }
        AvatarService.UnlockAvatar(head, body, extra);
    }
    
    /// <summary>
    /// Substring match: the first enum name that contains the text wins, so a name inside a longer,
    /// earlier-listed name returns the earlier index; returns -1 when nothing matches.
    /// </summary>
    private static int GetIndexOfEnum(string[] enums, string name)
    {
        for (int i = 0; i < enums.Length; i++)
        {
            if (enums[i].Contains(name))
            {
                return i;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Tells whether an apparel product is already owned by looking up its enum index in the
    /// matching AvatarService list; names without "Avatar" or of an unknown kind return false.
    /// </summary>
    public static bool ApparelPurchased(IProduct item)
    {
        string text = ((ProductID)item.ItemID).ToString();
        if (!text.Contains("Avatar")) {
            return false;
        }

        string itemKind = text.Split(Convert.ToChar("_"))[0];
        string outfitName = text.Split(Convert.ToChar("_"))[1];
        switch (itemKind)
        {
        case "AvatarBody":
            return AvatarService.Body.Contains(ShopManager.GetIndexOfEnum(Enum.GetNames(typeof(AvatarOutfit)), outfitName.ToUpper()));
        case "AvatarHead":
            return AvatarService.Head.Contains(ShopManager.GetIndexOfEnum(Enum.GetNames(typeof(AvatarHead)), outfitName.ToUpper()));
        case "AvatarExtra":
            return AvatarService.Extra.Contains(ShopManager.GetIndexOfEnum(Enum.GetNames(typeof(AvatarExtra)), outfitName.ToUpper()));
        default:
            return false;
        }
    }
    
    /// <summary>
    /// Outcome of TryBuyItems; ERROR covers both ids with no route and helpers that return false.
    /// </summary>
    public enum PurchaseOutcome
    {
        SUCCESS,
        NOT_ENOUGH_COINS,
        ERROR
    }
    
    public enum TransactionState
    {
        SUCCESS,
        TRANSACTION_STARTED,
        NO_CONNECTION,
        TRANSACTION_FAILED
    }
    
    /// <summary>
    /// Keeps Init from subscribing the relays more than once.
    /// </summary>
    private static bool isInitialized;
    
    public static StoreFront store;
    
    public delegate void ShopManagerEventHandler();
    
    private static string baseUrl = "shop/";

    /// <summary>
    /// Runs once; a store assigned before Init is kept, otherwise an AndroidStore is created, and
    /// its coin events are relayed to this class's static events.
    /// </summary>
    public static void Init()
    {
        if (ShopManager.isInitialized)
        {
            return;
        }

        if (ShopManager.store == null)
        {
            ShopManager.store = new AndroidStore();
        }
        ShopManager.store.OnCoinsPurchaseSuccess += new StoreFront.StoreFrontEventHandler(ShopManager.OnCoinsStorePurchaseSuccess);
        ShopManager.store.OnCoinsPurchaseFail += new StoreFront.StoreFrontEventHandler(ShopManager.OnCoinsStorePurchaseFail);
        ShopManager.isInitialized = true;
    }
    
    /// <summary>
    /// Needs Init to have set store, or the call hits a null reference.
    /// </summary>
    public static bool CanPurchase()
    {
        return ShopManager.store.CanMakePurchase();
    }
    
    public static void PurchaseCoins(int amount)
    {
        ShopManager.store.PurchaseCoins(amount);
    }
    
    /// <summary>
    /// Relays the store's event to subscribers of ShopManager's own event; the null check skips the
    /// call when nobody subscribed.
    /// </summary>
    public static void OnCoinsStorePurchaseSuccess()
    {
        if (ShopManager.OnCoinsPurchaseSuccess != null)
        {
            ShopManager.OnCoinsPurchaseSuccess();
        }
    }
    
    public static void OnCoinsStorePurchaseFail()
    {
        if (ShopManager.OnCoinsPurchaseFail != null)
        {
            ShopManager.OnCoinsPurchaseFail();
        }
    }
    
    public static void RefreshProductList()
    {
        ShopManager.store.RefreshProductList();
    }
    
    /// <summary>
    /// Leaves store null, so the store wrappers need a new store before they are used again.
    /// </summary>
    public static void Dispose()
    {
        ShopManager.store.Dispose();
        ShopManager.store = null;
    }
}
