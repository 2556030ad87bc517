/*
 * Sets up three in-game boost buttons, each unlocked by level progress, and loads a boost into the
 * main cannon when its button is tapped. Start picks each slot's boost from the current level
 * index and draws its icon and count. UseBoost1 to UseBoost3 pass their slot to useBoost, which
 * checks the cannon, the slot and the stock before spending anything.
 */
using Assets.Cysavan.Extensions;
using UnityEngine;

public class IngameBoostButtons : SweetMonoBehaviour {
    public UIButton Boost1;
    public UIButton Boost2;
    public UIButton Boost3;

    /// <summary>
    /// NONE while the slot is still locked for this level.
    /// </summary>
    GameBoost selectedBoost1;
    GameBoost selectedBoost2;
    GameBoost selectedBoost3;

    // Use this for initialization
    void Start()
    {
        // Without a user, nothing is set up and all three slots keep their default values.
        if (AdventureFrameworkGrandWizard.Instance.user == null) 
        {
            return;// should not happen
        }
        setupBoost1();
        setupBoost2();
        setupBoost3();
    }
    /// <summary>
    /// Shows the stock count, raised to 0 if negative, and picks the sprite; a locked or unlisted
    /// boost gets the locked icon and its count is hidden.
    /// </summary>
    void setupIconCount(UIButton button, GameBoost boost)
    {
        var icon = button.GetComponentInChildren<UISprite>();
        var countTextMesh = button.GetComponentInChildren<TextMesh>();
        var count = BoostManager.BoostCount(boost); 
        if(count <= 0) count = 0;
        countTextMesh.text = count.ToString();
        switch(boost)
        {
            default:
            case GameBoost.NONE:
                icon.spriteName = "locked icon";
                NGUITools.SetActive(countTextMesh.gameObject, false);
                break;
            case GameBoost.INGAME_DYNAMITE:
                icon.spriteName = "Booster_Enlarged_Bucket";
                break;
            case GameBoost.INGAME_CHAIN:
                icon.spriteName = "Booster_Extra moves";
                break;
            case GameBoost.INGAME_GIANT:
                icon.spriteName = "Booster_Big ball";
                break;
        }
    }

    /// <summary>
    /// Slot 1 unlocks above level 2, slot 2 above level 5 and slot 3 above level 8; level 6 gives
    /// dynamite and chain but leaves slot 3 locked.
    /// </summary>
    private void setupBoost1()
    {
        selectedBoost1 = GameBoost.NONE;
        if (LevelData.MainHUD.currentLevelIndex > 2)
        {
            selectedBoost1 = GameBoost.INGAME_DYNAMITE;
        }

        setupIconCount(Boost1, selectedBoost1);
    }
    private void setupBoost2()
    {
        selectedBoost2 = GameBoost.NONE;
        if (LevelData.MainHUD.currentLevelIndex > 5)
        {
            selectedBoost2 = GameBoost.INGAME_CHAIN;
        }

        setupIconCount(Boost2, selectedBoost2);
    }
    private void setupBoost3()
    {
        selectedBoost3 = GameBoost.NONE;
        if (LevelData.MainHUD.currentLevelIndex > 8)
        {
            selectedBoost3 = GameBoost.INGAME_GIANT;
        }

        setupIconCount(Boost3, selectedBoost3);
    }
    /// <summary>
    /// With no stock, openPurchaseDialog is called only if ShopManager allows buying, and nothing
    /// else happens. With stock, the label is lowered, the boost is consumed, and the cannon is
    /// loaded and told to set up the item.
    /// </summary>
    private void useBoost(UIButton button, GameBoost boost)
    {
        if (LevelData.MainHUD.mainCannon.currentBoost != GameBoost.NONE)
        {
            return; // if a boost is already loaded. do nothing
        }
        if (boost == GameBoost.NONE)
        {
            return; // if the button is inactive
        }
        int boostCount = BoostManager.BoostCount(boost);

        if (boostCount <= 0)
        {
            if (ShopManager.CanPurchase())
            {
                openPurchaseDialog(boost);
            }
            return;
        }
        // The label shows the count minus one directly instead of reading BoostManager again after
        // ConsumeBoost.
        button.GetComponentInChildren<TextMesh>().text = (boostCount - 1).ToString();

        BoostManager.ConsumeBoost(boost);
        LevelData.MainHUD.mainCannon.currentBoost = boost;
        LevelData.MainHUD.mainCannon.SetupLoadedItem();
    }

    private void openPurchaseDialog(GameBoost boost)
    {
        ProductID originId = ProductID.Consumable_Lives; // this is only to satisfy the compiler tests, else we would have to give it a default value
        
        switch (boost)
        {            
            case GameBoost.INGAME_CHAIN:
                    originId = ProductID.Consumable_Lives;
                break;
            case GameBoost.INGAME_DYNAMITE:
                    originId = ProductID.Consumable_Lives;
                break;
            case GameBoost.INGAME_GIANT:
                    originId = ProductID.Consumable_Lives;
                break;
        }        
    }

    // Update is called once per frame
    void Update () {
	}
    public void UseBoost1()
    {
        useBoost(Boost1, selectedBoost1);
    }
    public void UseBoost2()
    {
        useBoost(Boost2, selectedBoost2);
    }
    public void UseBoost3()
    {
        useBoost(Boost3, selectedBoost3);
    }
}
