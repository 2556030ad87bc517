/*
 * Offers to refill flower dust by buying the large dust product, shown as an animated popup
 * through the History stack. Start caches the coin window, the product and the locker room. Refill
 * buys the product and on success updates the current dream machine, plays a bought effect and
 * closes. When coins are short it opens the coin window with this object as listener, so a coin
 * purchase retries Refill.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.AdventureFramework.NotificationPopup;
using Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.Flowerpop.Shop;
using UnityEngine;

public class OutOfFlowerdustPopup : SweetMonoBehaviour, IPopup, ICoinWindowListener
{
    public GameObject ItemBoughtContainer;
    public GameObject IconBoughtFlash;

    private CoinWindow coinWindow;
    private IProduct largeFlowerDustShopItem;
    private LockerRoom lockerRoom;
    
    new private Animator animator;

    private void Start()
    {
        coinWindow = FindObjectOfType<CoinWindow>();
        largeFlowerDustShopItem = ProductFactory.GetShopItem(ProductID.FlowerDust_Large);
        lockerRoom = FindObjectOfType<LockerRoom>();
    }

    public void Open()
    {
        var popup = new NavigatePopup(this);
        History.Instance.PushHistory(popup);
    }

    public void OpenPopup()
    {
        gameObject.SetActive(true);

        // The animator is looked up lazily on first open and then reused.
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        animator.SetBool("Open", true);
    }

    void Close()
    {
        History.Instance.PopHistory(null);
    }

    public void ClosePopup()
    {
        // Relies on OpenPopup having cached the animator. Hiding waits 0.8 s so the close
        // animation can play first.
        animator.SetBool("Open", false);
        // Invoke finds the method by its name string, so renaming hidePopup breaks this call
        // without any compile error.
        Invoke("hidePopup", 0.8f);
    }

    void hidePopup()
    {
        gameObject.SetActive(false);
    }

    void Refill()
    {
        ShopManager.PurchaseOutcome result = ShopManager.Instance.TryBuyItems(largeFlowerDustShopItem);

        switch (result)
        {
            case ShopManager.PurchaseOutcome.SUCCESS:
                if (DreamMachine.CurrentMachine != null)
                {
                    DreamMachine.CurrentMachine.SetDust();
                }

                ShowItemBoughtEffect();

                // Close pops History, which takes this popup off the stack after a successful
                // purchase.
                Close();
                break;
            case ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS:
                // Passing this as listener lets OnCoinsPurchased retry the refill once coins
                // arrive.
                var navigateCoinWindow = new NavigateCoinWindow(coinWindow, largeFlowerDustShopItem, this, null);
                History.Instance.PushHistory(navigateCoinWindow);
                break;
            case ShopManager.PurchaseOutcome.ERROR:
                var notificationPopup = new CustomNotificationPopup(
                    "Unknown error",
                    "Something unexpected happen. Try again or restart the game.",
                    NotificationType.Error,
                    "SadSquirrel"
                );
                NotificationPopupManager.Show(notificationPopup);
                break;
        }
    }

    public void OnCoinsPurchased()
    {
        Refill();
    }

    /// <summary>
    /// Does nothing if no container prefab is assigned. Otherwise spawns a container and a flash at
    /// the container's position and labels it with the bought item's name.
    /// </summary>
    void ShowItemBoughtEffect()
    {
        if (ItemBoughtContainer)
        {
            var itemBoughtContainerInstance = (GameObject)Instantiate(ItemBoughtContainer);

            var itemBoughtEffect = (GameObject)Instantiate(IconBoughtFlash, itemBoughtContainerInstance.transform.position, Quaternion.identity);
            itemBoughtEffect.SetActive(true);

            itemBoughtContainerInstance.SetActive(true);


            // A resource icon is a prefab, so the sprite is cleared and the loaded prefab is
            // parented under the ItemIconTween child at its origin; otherwise IconPath is used as
            // a sprite name.
            if (largeFlowerDustShopItem.IconIsResource)
            {
                itemBoughtContainerInstance.GetComponentInChildren<UISprite>().spriteName = "Icon_BG_Empty";

                GameObject resourceInstance = (GameObject)Instantiate(Resources.Load(largeFlowerDustShopItem.IconPath));

                resourceInstance.transform.parent = itemBoughtContainerInstance.FindChildByName("ItemIconTween").transform;
                resourceInstance.transform.localScale = Vector3.one * 2500f;
                resourceInstance.transform.localPosition = Vector3.zero;
            }
            else
            {
                itemBoughtContainerInstance.GetComponentInChildren<UISprite>().spriteName = largeFlowerDustShopItem.IconPath;
            }

            itemBoughtContainerInstance.GetComponentInChildren<TextMesh>().text =
                            TextResource.GetString("shop.itemBought") +
                            TextResource.GetString(largeFlowerDustShopItem.Name) + "!";
        }
    }
}
