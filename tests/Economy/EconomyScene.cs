/*
 * Builds the shop's objects in code and helps the tests sign in and read server state. Each window
 * is put together on a new root: its component first, then the children its fields point at. Roots
 * that start inactive get their fields set before anything wakes, and Shop activates its root only
 * at the end. Buttons are UIButtonMessage children that send a named function to the root, and
 * tweens are TweenScale children with a 0.1 second duration. Shop also loads the shop level first
 * and builds its coin window through CoinWindow.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// Makes the shop's confirm popup, the coin window and the daily bonus window as their scenes
    /// hold them (a scene is not written), with the fields the scripts read; relaunches the game
    /// on the same device; and asks the server stand-in, over its own routes, what it keeps for
    /// the signed-in player.
    /// </summary>
    public static class EconomyScene
    {
        /// <summary>A new player signed in, in the first level's scene, where the test's objects then live.</summary>
        public static AdventureFrameworkGrandWizard SignInToTheFirstLevel()
        {
            // Signing in moves the game to game_scene; the assert fails the test if that level
            // never loads.
            AdventureFrameworkGrandWizard wizard = GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            return wizard;
        }

        /// <summary>The game launched again on this device: not signed in until frames run.</summary>
        public static AdventureFrameworkGrandWizard Relaunch()
        {
            // Starting with the running game's persistentDataPath lets the new start see the same
            // device storage as the previous run.
            return GameHost.Start(Application.persistentDataPath);
        }

        public static void RunUntilSignedIn(AdventureFrameworkGrandWizard wizard)
        {
            // Signed in means three things hold within 5 seconds: the player is authenticated, has
            // a user id above zero, and no level is loading.
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && wizard.user.UserId > 0 && !LevelService.Loading, 5));
        }

        public static int ServerBoost(GameBoost boost)
        {
            // Boosts are matched on BoostId against the enum's integer value; a boost the server
            // does not list counts as 0.
            JToken found = GameHost.ServerReply("boost/GetBoosts/")["Boosts"].FirstOrDefault(b => (int)b["BoostId"] == (int)boost);
            return found == null ? 0 : (int)found["Quantity"];
        }

        /// <summary>The scene's sound player, made from the game's view of it.</summary>
        public static void SoundPlayer()
        {
            // Instantiate gives the copy a (Clone) suffix, so the copy is renamed to the plain
            // AudioManager name.
            Object.Instantiate(Resources.Load("Audio/AudioManager_object")).name = "AudioManager";
        }

        /// <summary>The confirm popup (inactive until opened) with its coin holder and Buy button.</summary>
        public static ConfirmPopup ConfirmPopup()
        {
            GameObject root = new GameObject("ConfirmPopup");
            // The root stays inactive, so components on it do not wake while the fields are
            // filled, and ShopTests.Buy expects it to become active only when navigated to.
            root.SetActive(false);
            ConfirmPopup popup = root.AddComponent<ConfirmPopup>();
            popup.inTweener = Tween(root, "Panel");
            popup.inTweenerCoin = Tween(root, "CoinHolderTween");
            // The icon sits under the Panel tween's object, so it scales along with the panel.
            popup.IconContainer = GameHost.Child(popup.inTweener.gameObject, "Icon").AddComponent<UISprite>();
            popup.price = GameHost.Child(root, "Price").AddComponent<TextMesh>();
            popup.itemName = GameHost.Child(root, "Name").AddComponent<TextMesh>();
            popup.description = GameHost.Child(root, "Description").AddComponent<TextMesh>();
            popup.CoinHolder = GameHost.Child(root, "CoinHolder", false);
            // The Buy button sends Buy to the root, where the ConfirmPopup component receives it.
            Button(root, "BuyButton", "Buy");
            return popup;
        }

        /// <summary>
        /// The shop scene's root: the shop with its item template, the draggable panel holding the
        /// grid, the header and a tab for each category, and the coin window.
        /// </summary>
        public static ShopGUI Shop()
        {
            // The level switch completes only as frames run, and it destroys the old level's
            // objects, so one frame runs before the shop's objects are made.
            Application.LoadLevel("shop");
            EngineHost.RunFrame();
            GameObject root = new GameObject("Shop");
            root.SetActive(false);
            ShopGUI shop = root.AddComponent<ShopGUI>();
            GameObject item = GameHost.Child(root, "ItemContainer", false);
            ShopItemContainer container = item.AddComponent<ShopItemContainer>();
            container.IconContainer = GameHost.Child(item, "Icon").AddComponent<UISprite>();
            container.description = GameHost.Child(item, "Description").AddComponent<TextMesh>();
            container.cost = GameHost.Child(item, "Cost").AddComponent<TextMesh>();
            container.nameText = GameHost.Child(item, "Name").AddComponent<TextMesh>();
            GameHost.Child(item, "BuyBtn").AddComponent<UIButtonMessage>().functionName = "Buy";
            shop.itemContainer = item;
            shop.itemBoughtContainer = GameHost.Child(root, "ItemBought");
            shop.draggableParent = GameHost.Child(root, "Panel").AddComponent<UIDraggablePanel>();
            GameHost.Child(shop.draggableParent.gameObject, "Grid").AddComponent<UIGrid>();
            shop.header = GameHost.Child(root, "Header").AddComponent<ShopHeader>();
            shop.header.title = GameHost.Child(shop.header.gameObject, "Title").AddComponent<TextMesh>();
            shop.header.infoText = GameHost.Child(shop.header.gameObject, "Info").AddComponent<TextMesh>();
            shop.header.draggablePanel = shop.draggableParent;
            // There is one tab per category, in this order, and each ShopTab sits on a Button
            // child under a Tab-plus-category object.
            foreach (ShopItemCategory category in new[] { ShopItemCategory.CLOTHES, ShopItemCategory.BOOSTER, ShopItemCategory.LIFES, ShopItemCategory.FLOWER_DUST })
            {
                ShopTab tab = GameHost.Child(GameHost.Child(root, "Tab" + category), "Button").AddComponent<ShopTab>();
                tab.category = category;
                // The ?? keeps the first tab made, so the initial tab is CLOTHES.
                shop.initalTab = shop.initalTab ?? tab;
            }
            shop.coinWindow = CoinWindow().gameObject;
            root.SetActive(true);
            return shop;
        }

        /// <summary>The coin window with its pack frame and bought-coins animation.</summary>
        public static CoinWindow CoinWindow()
        {
            // This root stays active, so CoinWindow's Awake runs during AddComponent, before the
            // fields below are set; Start waits for a frame.
            GameObject root = new GameObject("CoinWindow");
            CoinWindow window = root.AddComponent<CoinWindow>();
            window.scaleObject = GameHost.Child(root, "Scale");
            window.alphaObject = GameHost.Child(root, "Alpha");
            window.CoinsHolder = GameHost.Child(root, "CoinsHolder");
            window.frameParent = GameHost.Child(window.scaleObject, "Frames");
            window.CoinsNotice = GameHost.Child(window.scaleObject, "CoinsNotice", false);
            window.CoinsNoticeText = GameHost.Child(window.CoinsNotice, "Text").AddComponent<TextMesh>();
            window.CoinsNoticeSprite = GameHost.Child(window.CoinsNotice, "Sprite").AddComponent<UISprite>();
            window.CoinsNoticeIcon3D = GameHost.Child(window.CoinsNotice, "Icon3D");
            // Both templates are grouped under this child. The tests later find their copies as
            // CoinPackContainers under frameParent and as BoughtCoins(Clone).
            GameObject templates = GameHost.Child(root, "Templates", false);
            GameObject frame = GameHost.Child(templates, "CoinPackFrame");
            CoinPackContainer pack = frame.AddComponent<CoinPackContainer>();
            pack.amountText = GameHost.Child(frame, "Amount").AddComponent<TextMesh>();
            pack.priceText = GameHost.Child(frame, "Price").AddComponent<TextMesh>();
            frame.AddComponent<UIButtonMessage>().functionName = "Buy";
            window.framePrefab = frame;
            GameObject bought = GameHost.Child(templates, "BoughtCoins");
            bought.AddComponent<BoughtCoinsAnimation>().textMesh = bought.AddComponent<TextMesh>();
            // The % is filled with the bought amount, which gives '+40 coins' for the 40-coin
            // pack.
            bought.GetComponent<TextMesh>().text = "+% coins";
            window.BoughtCoinsAnimation = bought;
            return window;
        }

        /// <summary>The daily bonus window (inactive until opened): five chests with their marks, and the claim button.</summary>
        public static DailyBonus DailyBonusWindow()
        {
            GameObject root = new GameObject("DailyBonus");
            root.SetActive(false);
            DailyBonus bonus = root.AddComponent<DailyBonus>();
            // Each array has five slots, one per day, and index 0 is today for a new player.
            bonus.Chests = new GameObject[5];
            bonus.Checkmarks = new GameObject[5];
            bonus.Locks = new GameObject[5];
            bonus.Icons = new GameObject[5];
            bonus.ChestMaterials = new Material[5];
            bonus.ChestPositions = new Transform[5];
            bonus.DayText = new TextMesh[5];
            for (int i = 0; i < 5; i++)
            {
                bonus.Chests[i] = GameHost.Child(root, "Chest" + i);
                bonus.Chests[i].AddComponent<MeshRenderer>();
                bonus.Checkmarks[i] = GameHost.Child(root, "Checkmark" + i, false);
                bonus.Locks[i] = GameHost.Child(root, "Lock" + i, false);
                bonus.Icons[i] = GameHost.Child(root, "Icon" + i, false);
                bonus.ChestMaterials[i] = new Material();
                bonus.ChestPositions[i] = GameHost.Child(root, "ChestPosition" + i).transform;
                bonus.DayText[i] = GameHost.Child(root, "Day" + i).AddComponent<TextMesh>();
                bonus.DayText[i].gameObject.AddComponent<MeshRenderer>();
            }
            bonus.ChestEffect = GameHost.Child(root, "ChestEffect");
            bonus.ClaimChest = GameHost.Child(root, "ClaimChest", false);
            bonus.ClaimChest.AddComponent<TweenScale>();
            bonus.ClaimedChestTop = GameHost.Child(bonus.ClaimChest, "Top");
            bonus.ClaimedChestTop.AddComponent<MeshRenderer>();
            bonus.ClaimedChestBottom = GameHost.Child(bonus.ClaimChest, "Bottom");
            bonus.ClaimedChestBottom.AddComponent<MeshRenderer>();
            bonus.ClaimTween = Tween(root, "OtherChests");
            bonus.OpenTween = Tween(root, "Panel");
            bonus.BGAlphaTween = GameHost.Child(root, "Background").AddComponent<TweenAlpha>();
            bonus.InfoText = GameHost.Child(root, "InfoText").AddComponent<TextMesh>();
            bonus.TodayMaterial = new Material();
            // The claim button gets a BoxCollider, which the daily bonus test finds disabled after
            // a claim.
            Button(root, "ClaimButton", "Claim").AddComponent<BoxCollider>();
            return bonus;
        }

        /// <summary>A button child that sends functionName to root when clicked.</summary>
        private static GameObject Button(GameObject root, string name, string functionName)
        {
            GameObject button = GameHost.Child(root, name);
            UIButtonMessage message = button.AddComponent<UIButtonMessage>();
            message.target = root;
            message.functionName = functionName;
            return button;
        }

        /// <summary>
        /// The short 0.1 second duration lets each tween end within a few frames of the tests'
        /// waits.
        /// </summary>
        private static TweenScale Tween(GameObject parent, string name)
        {
            TweenScale tween = GameHost.Child(parent, name).AddComponent<TweenScale>();
            tween.duration = 0.1f;
            return tween;
        }
    }
}
