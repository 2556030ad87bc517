/*
 * Offers extra moves for coins when the player runs out, and otherwise leads to the level-failed
 * popup. OpenPopup raises the level's out-of-moves count, replays the child tweens, shows the
 * objectives and picks the extra-moves product from that count. BuyMoves tries the purchase.
 * Success grants moves and pops the history without navigating. Too few coins opens the coin
 * window, whose OnCoinsPurchased callback retries the purchase after a short wait. ClosePopup
 * records failure metrics and opens the level-failed popup; Update hides this popup once the HUD
 * has balls again.
 */
using Assets.Cysavan.AdventureFramework.NotificationPopup;
using Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems;
using Assets.Cysavan.Flowerpop.Shop;
using Assets.Cysavan.Helpers;

using System;
using System.Collections;
using UnityEngine;

public class OutOfMovesPopup : SweetMonoBehaviour, IPopup, Assets.Cysavan.Flowerpop.Shop.ICoinWindowListener {
    public GameObject NoLivesGui;
    public CoinWindow coinWindow;
    public CoinsHolder coinsHolder;
    public LevelFailedPopup levelFailed;
    public GameObject objectiveOne;
    public GameObject objectiveTwo;
    public TextMesh CoinText;
    public UIAnchor anchor;
    /// <summary>
    /// Set by OpenPopup, which must run before BuyMoves or OpenCoinWindow use it.
    /// </summary>
    private IProduct extraMovesShopItem;

    public void Preload() {
        levelFailed.PreloadAvatar();
    }

    public void Open() {
        var navigate = new NavigatePopup(this);
        History.Instance.PushHistory(navigate);
    }

    /// <summary>
    /// Each purchase outcome leads somewhere different: success grants moves, too few coins opens
    /// the coin window, and an error shows a notification.
    /// </summary>
    public void BuyMoves() {
        ShopManager.PurchaseOutcome purchaseOutcome = ShopManager.Instance.TryBuyItems(extraMovesShopItem);
        switch (purchaseOutcome) {
            case ShopManager.PurchaseOutcome.SUCCESS:
                AdventureFrameworkGrandWizard.Instance.MovesBought("Just passing along text for no reason whatsoever");
                MetricsManager.ProgressionLevelBuyMoves(LevelData.MainHUD.currentLevelIndex,
                    LevelData.MainHUD.OutOfMovesCount);
                History.Instance.PopWithoutNavigate(null);
                break;
            case ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS:
                OpenCoinWindow();
                break;
            case ShopManager.PurchaseOutcome.ERROR:
                NotificationPopupManager.Show(new CustomNotificationPopup("Unknown error", "Something unexpected happen. Try again or restart the game.",
                    NotificationType.Error, @"SadSquirrel"));
                break;
        }
    }

    public void Update() {
        // Hides the popup as soon as the HUD reports any balls left.
        if (LevelData.MainHUD.NumBalls > 0) {
            if (gameObject.activeSelf)
                NGUITools.SetActive(gameObject, false);
        }
    }

    private void OpenCoinWindow() {
        var coinNavigator = new NavigateCoinWindow(coinWindow, extraMovesShopItem, this, null);
        History.Instance.PushHistory(coinNavigator);
    }

    public void OnCoinsPurchased() {
        StartCoroutine(WaitForTheCoinPopupToClose());
    }

    /// <summary>
    /// Retries BuyMoves 0.3 seconds after coins are bought; if coins still fall short, the coin
    /// window opens again.
    /// </summary>
    private IEnumerator WaitForTheCoinPopupToClose() {
        yield return new WaitForSeconds(0.3f);
        BuyMoves();
    }

    public void EndGame() {
        History.Instance.PopHistory(null);
    }

    public void OpenPopup() {
        // Incremented before the product is chosen, so the first showing in a level uses a count
        // of 1.
        LevelData.MainHUD.OutOfMovesCount++;

        NGUITools.SetActive(gameObject, true);
        foreach (UITweener tweener in GetComponentsInChildren<UITweener>()) {
            // Each tweener is rewound to its start and replayed forward, so the opening animation
            // runs again on every showing.
            tweener.Sample(0, false);
            tweener.Reset();
            tweener.Play(true);
        }

        MapSettings settings = MapSettingsManager.Instance.GetLevelSettings(LevelData.MainHUD.currentLevelIndex);
        var objectiveDisplayer = new ObjectiveDisplayer(objectiveOne, objectiveTwo);
        objectiveDisplayer.DisplayObjectiveLabels(settings, "OutOFMoves");
        objectiveDisplayer.ColorBackgrounds(settings);

        // Configure product
        ProductID id;
        // The first showing uses ExtraMoves0, the second ExtraMoves1, the third ExtraMoves2, and
        // every later showing ExtraMoves3.
        switch (LevelData.MainHUD.OutOfMovesCount) {
            case 1:
                id = ProductID.ExtraMoves0;
                break;
            case 2:
                id = ProductID.ExtraMoves1;
                break;
            case 3:
                id = ProductID.ExtraMoves2;
                break;
            default:
                id = ProductID.ExtraMoves3;
                break;
        }
        extraMovesShopItem = ProductFactory.GetShopItem(id);
        CoinText.text = extraMovesShopItem.Cost.ToString();
    }

    public void ClosePopup() {
        LevelData.MainHUD.HideCamera();
        LevelData.MainHUD.CheckNewHighscore(true);
        // Flowers collected are reported as required minus still required, e.g. 10 required with 3
        // left reports 7.
        var numRequiredFlowers = LevelData.MainHUD.numRequiredFlowers;
        var numRequiredPegsLeft = LevelData.NumRequiredPegsLeft();
        var playTime = DateTime.Now - LevelData.MainHUD.StartTime;
        MetricsManager.ProgressionLevelFailed(
            LevelData.MainHUD.currentLevelIndex,
            LevelData.AttemptCount,
            LevelData.MainHUD.OutOfMovesCount,
            (int)playTime.TotalSeconds,
            FlowerDustManager.Instance.CurrentDust,
            numRequiredFlowers - numRequiredPegsLeft,
            numRequiredPegsLeft
        );

        levelFailed.Open();
        NGUITools.SetActive(gameObject, false);
    }
}
