/*
 * Confirmation popup for buying a shop item with coins. Open shows the item's icon, name,
 * description and price and pauses the game. If the player can't afford it, Open hands over to the
 * coin window instead, with this popup as its listener. Buy spends coins through ShopManager,
 * grants the matching boost, lives or dust, and closes through the navigation history. After coins
 * are bought, OnCoinsPurchased is called and runs Buy again.
 */
using System;
using System.Collections;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.Shop;
using UnityEngine;

public class ConfirmPopup : SweetMonoBehaviour, ICoinWindowListener
{
    private IProduct shopItem;

    /// <summary>
    /// Maximum letters per description line used by SetDescriptionText; spaces are not counted.
    /// </summary>
    public int charCap = 20;

    public UISprite IconContainer;
    public TweenScale inTweener;
    public TweenScale inTweenerCoin;
    public GameObject dreamMachine;
    public CoinWindow buyCoinsPopup;
    public GameObject IconBoughtFlash;
    public GameObject ItemBoughtContainer;
    public GameObject CoinHolder;
    public TextMesh price;
    public TextMesh itemName;
    public TextMesh description;

    /// <summary>
    /// The 3D icon made for the current item, destroyed when the popup closes.
    /// </summary>
    GameObject cur3DIcon;
    /// <summary>
    /// Run after a successful purchase, once the metrics are logged.
    /// </summary>
    public Action onItemBought { get; set; }
    private bool tweenOnCoinHolder = false;
    /// <summary>
    /// True while DoClose runs, so ClosePopup can't start a second close.
    /// </summary>
    public bool closing {
        get;
        set;
    }

    INavigator navigator;

    private void Awake() 
    {
        // Sets the scale the in-tween grows to.
        inTweener.to = new Vector3(1.3f, 1.35f, 1.0f);
    }

    /// <summary>
    /// Logs a declined purchase with cost 0 before leaving. CloseNoMetrics leaves without logging.
    /// </summary>
    public void Close()
    {
        MetricsManager.ShopConfirmWindow(shopItem.Name.ToString(), false, 0);
        History.Instance.PopHistory(navigator);
    }

    public void CloseNoMetrics()
    {
        History.Instance.PopHistory(navigator);
    }

    public void ClosePopup() 
    {
        if(gameObject.activeSelf && !closing) {
            StartCoroutine(DoClose());
        }
    }

    /// <summary>
    /// Plays the tweens backwards, unpauses outside the game scene, waits for the tweens to finish,
    /// then removes the 3D icon and hides the popup.
    /// </summary>
    IEnumerator DoClose() 
    {
        closing = true;
        if (inTweener) inTweener.Play(false);
        if(Application.loadedLevelName != "game_scene") { GameStateContainer.currentState = GameState.RUNNING; }
        yield return new WaitForSeconds(inTweener.duration);

        if(tweenOnCoinHolder) {
            inTweenerCoin.Play(false);
            yield return new WaitForSeconds(inTweenerCoin.duration);
        } else {
            CoinHolder.SetActive(true);
        }        

        if(cur3DIcon) Destroy(cur3DIcon);
        closing = false;
        if(CoinHolder != null)CoinHolder.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The coin holder is tweened in and out only when CoinHolderWithTween is true.
    /// </summary>
    public void Open(INavigator nav, IProduct item, Action onItemBoughtAction = null, bool ignoreCoinCheck = false, bool CoinHolderWithTween = true)
    {
        navigator = nav;
        onItemBought = onItemBoughtAction;

        if(CoinHolder) CoinHolder.SetActive(true);
        tweenOnCoinHolder = CoinHolderWithTween;

        if(inTweener) inTweener.Play(true);
        if(tweenOnCoinHolder) inTweenerCoin.Play(true);

        shopItem = item;
        closing = false;
        if (item.IconPath != null)
        {
            if (!item.IconIsResource)
            {
                IconContainer.spriteName = item.IconPath;
            }
            else
            {
                // A 3D icon gets an empty background sprite. The model is parented under the
                // tweened object so it scales with the popup and sits where the sprite would be.
                IconContainer.spriteName = "Icon_BG_Empty";
                var newIcon = (GameObject)Instantiate(Resources.Load(item.IconPath));
                newIcon.transform.parent = inTweener.transform;
                newIcon.transform.localPosition = IconContainer.transform.localPosition;
                newIcon.transform.localScale = Vector3.one*1500f;
                cur3DIcon = newIcon;
            }
        }
        // When the item can't be afforded, the popup itself is not shown. Its navigator entry is
        // replaced by the coin window, with this popup passed as the coin window's listener.
        if (!ignoreCoinCheck && !CheckIfCanAfford())
        {
            print(ignoreCoinCheck);
            if (buyCoinsPopup == null) buyCoinsPopup = FindObjectOfType<CoinWindow>();
            NGUITools.SetActive(buyCoinsPopup.gameObject, true);
            History.Instance.PopWithoutNavigate(navigator);
            History.Instance.PushHistory(new NavigateCoinWindow(buyCoinsPopup, item, this));
        }
        else
        {
            // Name and description are translation keys and are looked up only when set.
            if (shopItem.Name != null)
            {
                itemName.text = TextResource.GetString(item.Name);
            }
            if (shopItem.Description != null)
            {
                SetDescriptionText(TextResource.GetString(item.Description));
            }

            price.text = shopItem.Cost.ToString();
            gameObject.SetActive(true);
            // Pauses the game while the confirmation is open; DoClose and Buy set it running again
            // outside the game scene.
            GameStateContainer.currentState = GameState.PAUSED;
        }
    }

    /// <summary>
    /// False when no item has been opened yet.
    /// </summary>
    public bool CheckIfCanAfford()
    {
        if (shopItem == null) return false;
        return ShopManager.Instance.CheckIfCanAfford(shopItem.Cost);
    }

    /// <summary>
    /// Maps product IDs to icon sprite names. Any ID not listed gets "Booster_Generic".
    /// </summary>
    static string getIconByItem(ProductID item)
    {
        switch (item)
        {
            case ProductID.Consumable_Extra_Moves:
            case ProductID.ExtraMoves0:
            case ProductID.ExtraMoves1:
            case ProductID.ExtraMoves2:
            case ProductID.ExtraMoves3:
                return "3 moves";
            case ProductID.FlowerDust_Small:
                return "Shop_FD_SMALL";
            case ProductID.FlowerDust_Medium:
                return "Shop_FD_MEDIUM";
            case ProductID.FlowerDust_Large:
                return "Shop_FD_LARGE";
            case ProductID.Consumable_Lives:
            case ProductID.Consumable_FullLives:
                return "Lives_ONE";
        }
        return "Booster_Generic";
    }

    /// <summary>
    /// Each successful outcome grants exactly one effect chosen by the product ID.
    /// </summary>
    public void Buy()
    {
        var result = ShopManager.Instance.TryBuyItems(shopItem);
        if (result == ShopManager.PurchaseOutcome.SUCCESS)
        {
            ShowItemBoughtEffect();
            switch((ProductID)shopItem.ItemID) {
                case ProductID.Consumable_Extra_Moves:
                    BoostManager.AddBoost(1, GameBoost.EXTRA_MOVES);
                    break;
                case ProductID.Consumable_Bigbucket:
                    BoostManager.AddBoost(1, GameBoost.LARGE_BUCKET);
                    break;
                case ProductID.Consumable_Guide: 
                    BoostManager.AddBoost(1, GameBoost.EXTENDED_GUIDE);
                    break;
                case ProductID.Consumable_Two_Balls: 
                    BoostManager.AddBoost(1, GameBoost.TWO_BALLS);
                    break;
                case ProductID.Consumable_Two_Nuts: 
                    BoostManager.AddBoost(1, GameBoost.TWO_NUTS);
                    break;
                case ProductID.ExtraMoves0: 
                case ProductID.ExtraMoves1:
                case ProductID.ExtraMoves2:
                case ProductID.ExtraMoves3:
                    AdventureFrameworkGrandWizard.Instance.MovesBought(string.Empty);
                    break;
                case ProductID.Consumable_Lives: 
                    LifeManager.AddLife(1, false); 
                    break;
                case ProductID.Consumable_FullLives: 
                    LifeManager.AddLife(LifeManager.Instance.maxLives, false); 
                    break;
                // The default branch catches dust packs by their enum name containing
                // "FlowerDust", and refreshes the dream machine only when one is active.
                default: 
                        // Flowerdust
                    if (((ProductID)shopItem.ItemID).ToString().Contains("FlowerDust") && DreamMachine.CurrentMachine != null) {
                        DreamMachine.CurrentMachine.SetDust();
                    }
                    break;
            }
            MetricsManager.ShopConfirmWindow(shopItem.Name.ToString(), true, shopItem.Cost);
            if(onItemBought != null) onItemBought();
        }
        else if (result == ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS)
        {
            // Not enough coins opens the coin window and returns early. The popup stays open, so
            // OnCoinsPurchased can run Buy again after coins are bought.
            if (buyCoinsPopup == null) buyCoinsPopup = FindObjectOfType<CoinWindow>();
            NGUITools.SetActive(buyCoinsPopup.gameObject, true);
            if(CoinHolder) CoinHolder.SetActive(false);
            // quick fix for opening shop from noLives board
            if(NoLivesGUI.CurrentNoLives != null && Application.loadedLevelName == "world") {
                // In the world scene, the no-lives board is hidden so the coin window can be seen.
                NoLivesGUI.CurrentNoLives.gameObject.SetActive(false);
            }
            History.Instance.PushHistory(new NavigateCoinWindow(buyCoinsPopup, shopItem, this));
            return;
        }
        // Reached after success or any outcome other than not enough coins.
        if (Application.loadedLevelName != "game_scene" && result != ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS)
        {
            GameStateContainer.currentState = GameState.RUNNING;
        }

        // Leaves through the history when the popup is visible. When it isn't, only the 3D icon is
        // cleaned up.
        if(gameObject.activeSelf) {
            CloseNoMetrics();
        } else if(cur3DIcon)Destroy(cur3DIcon);
    }

    /// <summary>
    /// Does nothing unless a bought-effect template is assigned.
    /// </summary>
    private void ShowItemBoughtEffect()
    {
        if (ItemBoughtContainer)
        {
            var obj = (GameObject)Instantiate(ItemBoughtContainer);
            // A flash is spawned at the position of the effect copy.
            var flash = ((GameObject)Instantiate(IconBoughtFlash, obj.transform.position, Quaternion.identity));
            flash.SetActive(true);
            obj.SetActive(true);
            if (shopItem.IconIsResource)
            {
                obj.GetComponentInChildren<UISprite>().spriteName = "Icon_BG_Empty";
                var newIcon = (GameObject)Instantiate(Resources.Load(shopItem.IconPath));
                newIcon.transform.parent = obj.FindChildByName("ItemIconTween").transform;
                newIcon.transform.localScale = Vector3.one * 2500f;
                newIcon.transform.localPosition = Vector3.zero;
            }
            else
            {
                obj.GetComponentInChildren<UISprite>().spriteName = shopItem.IconPath;
            }
            // The message is the translated bought text, then the translated item name, then "!".
            obj.GetComponentInChildren<TextMesh>().text = TextResource.GetString("shop.itemBought") + TextResource.GetString(shopItem.Name) + "!";
        }
    }

    /// <summary>
    /// Called by the coin window once the new balance covers the item; it shows the coin holder
    /// again and retries the purchase.
    /// </summary>
    public void OnCoinsPurchased()
    {        
        if(CoinHolder) CoinHolder.SetActive(true);
        Buy();
    }

    /// <summary>
    /// Wraps the description by words into lines of at most charCap letters. Only letters are
    /// counted, not spaces, and each word is followed by a space.
    /// </summary>
    void SetDescriptionText(string t)
    {
        description.text = string.Empty;
        var words = t.Split(' ');
        int charCount = 0;
        int lastIndex = 0;

        for (int i = 0; i < words.Length; i++)
        {
            // ## Next word will make the sentence longer than allowed
            if (charCount + words[i].Length > charCap)
            {
                // Flushes the words gathered so far and starts a new line. With charCap 20 and
                // three 8-letter words, the third makes 16+8=24, so the first two go on one line
                // and the third starts the next.
                for (int ii = lastIndex; ii < i; ii++)
                {
                    description.text += words[ii] + " ";
                    lastIndex = i;
                    charCount = 0;
                }
                description.text += "\n";
            }
            // ## End of -> push last remaining words
            if (i == words.Length - 1)
            {
                // The last word flushes whatever words are still pending.
                for (int ii = lastIndex; ii <= i; ii++)
                {
                    description.text += words[ii] + " ";
                    lastIndex = i;
                    charCount = 0;
                }
            }
            // The new word starts counting after any flush above.
            charCount += words[i].Length;
        }
    }
}
