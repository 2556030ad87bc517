using System;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    /// <summary>
    /// The world scene as the host loads it: its root objects (camera, background, owl, tutorial
    /// bubble, the boost handler, the level and highscore popups, the main menu) with the components and fields the
    /// map scripts read. The worlds themselves come from the game's own prefab views.
    /// </summary>
    internal static class WorldScene
    {
        /// <summary>Switches to the world scene once the start-up flow has loaded its own, makes the scene's objects and runs until the map is built.</summary>
        public static MainMenu Load()
        {
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene" || Application.loadedLevelName == "locker_room"), "start-up did not load its scene");
            // Today's bonus counts as claimed: the daily bonus window is a job of its own.
            AdventureFrameworkGrandWizard.Instance.user.DailyBonus = 0;
            Application.LoadLevel("world");
            EngineHost.RunFrame();
            Assert.Equal("world", Application.loadedLevelName);

            GameObject camera = Make("Main Camera", null);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            GameObject background = Make("Background", null);
            foreach (BackgroundType type in new[] { BackgroundType.EPIC_FOREST, BackgroundType.WINDMILL_FOREST, BackgroundType.CASTLE_HILL, BackgroundType.ROCKY_MOUNTAIN, BackgroundType.CREEPY_TOWN })
            {
                Make(type.ToString(), background.transform);
            }
            Make("Error", background.transform, false).AddComponent<GUIText>();
            background.AddComponent<Background>();

            GameObject owl = Make("DawnOwl", null);
            owl.AddComponent<DawnOwl>().TextBubble = Make("TextBubble", owl.transform, false);

            GameObject tutorials = Make("TutorialManager", null);
            GameObject bubble = Make("Bubble", tutorials.transform, false);
            BubbleText bubbleText = bubble.AddComponent<BubbleText>();
            bubbleText.text = bubble.AddComponent<TextMesh>();
            TutorialManager tutorialManager = tutorials.AddComponent<TutorialManager>();
            tutorialManager.tutorialBubble = bubble;
            tutorialManager.bubbleText = bubbleText;

            GameObject settingsObject = Make("SettingsMenu", null);
            SettingsMenu settings = settingsObject.AddComponent<SettingsMenu>();
            settings.musicButton = Checkbox("MusicButton", settingsObject, "ToggleMusic");
            settings.soundButton = Checkbox("SoundButton", settingsObject, "ToggleSound");

            Make("BoostManager", null).AddComponent<BoostHandler>();

            GameObject menuObject = Make("MainMenu", null);
            MainMenu menu = menuObject.AddComponent<MainMenu>();
            menu.gameModePopup = GameModePopup();
            menu.popup = LevelPopup(HighscorePopup());
            menu.mainGUI = Make("MainGUI", null);
            menu.leftArrow = Make("LeftArrow", menu.mainGUI.transform);
            menu.rightArrow = Make("RightArrow", menu.mainGUI.transform);
            menu.DailyBonusWindow = Make("DailyBonus", null, false).AddComponent<DailyBonus>();
            menu.CanSpinPopup = Make("CanSpinPopup", null, false).AddComponent<CanSpinPopup>();
            // The avatar prefab: an asset outside the scene, like the inactive template here.
            menu.avatar = Make("Avatar", null, false);
            menu.avatar.AddComponent<Avatar>();

            Assert.True(GameHost.RunUntil(() => MainMenu.worlds != null && MainMenu.worlds.CurrentWorld != null, 5), "the map was not built");
            EngineHost.RunFrame();
            return menu;
        }

        /// <summary>The level buttons of the focused world, by level number.</summary>
        public static LevelButton Button(int level)
        {
            foreach (LevelButton button in UnityEngine.Object.FindObjectsOfType<LevelButton>())
            {
                if (button.LevelIndex == level)
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>The hidden game-mode popup: its icon, goal texts and the close button sending Close.</summary>
        private static GameModeUnlockedPopup GameModePopup()
        {
            GameObject root = new GameObject("GameModeUnlockedPopup");
            root.SetActive(false);
            GameModeUnlockedPopup popup = root.AddComponent<GameModeUnlockedPopup>();
            popup.icon = GameHost.Child(root, "Icon").AddComponent<UISprite>();
            popup.info = GameHost.Child(root, "Info").AddComponent<TextMesh>();
            popup.description1 = GameHost.Child(root, "Description1").AddComponent<TextMesh>();
            popup.description2 = GameHost.Child(root, "Description2").AddComponent<TextMesh>();
            UIButtonMessage close = GameHost.Child(root, "CloseButton").AddComponent<UIButtonMessage>();
            close.target = root;
            close.functionName = "Close";
            return popup;
        }

        /// <summary>A settings checkbox telling the menu its state, with the off icon the menu switches.</summary>
        private static UICheckbox Checkbox(string name, GameObject receiver, string functionName)
        {
            GameObject button = Make(name, receiver.transform);
            Make("OffIcon_GUI", button.transform, false);
            UICheckbox checkbox = button.AddComponent<UICheckbox>();
            checkbox.eventReceiver = receiver;
            checkbox.functionName = functionName;
            return checkbox;
        }

        private static HighscorePopup HighscorePopup()
        {
            GameObject root = Make("HighscorePopup", null, false);
            HighscorePopup popup = root.AddComponent<HighscorePopup>();
            popup.fbButton = Make("FacebookButton", root.transform);
            popup.loadingIcon = Make("Loading", root.transform);
            popup.ConnectText = Make("ConnectText", root.transform);
            popup.InviteText = Make("InviteText", root.transform);
            popup.inviteAFriendIcon = Make("InviteIcon", root.transform);
            popup.BestScoreHolder = Make("BestScore", root.transform);
            popup.ScoreText = Make("Score", popup.BestScoreHolder.transform).AddComponent<TextMesh>();
            popup.GradientsHolder = new GameObject[0];
            popup.highscoreBoxParent = Make("Boxes", root.transform);
            popup.highscoreBoxPrefab = Make("HighscoreBox", null, false);
            popup.highscoreBoxPrefab.AddComponent<HighscoreListPosition>().Image = Make("Image", popup.highscoreBoxPrefab.transform).AddComponent<FriendImage>();
            return popup;
        }

        private static LevelPopup LevelPopup(HighscorePopup highscores)
        {
            GameObject root = Make("LevelPopup", null, false);
            LevelPopup popup = root.AddComponent<LevelPopup>();
            popup.HighscorePopup = highscores;
            popup.LevelName = Make("LevelName", root.transform).AddComponent<TextMesh>();
            popup.TargetScore = new GameObject[3];
            popup.Stars = new UISprite[3];
            for (int i = 0; i < 3; i++)
            {
                popup.TargetScore[i] = Make("TargetScore" + (i + 1), root.transform);
                Make("Text", popup.TargetScore[i].transform).AddComponent<TextMesh>();
                popup.Stars[i] = Make("Star" + (i + 1), root.transform).AddComponent<UISprite>();
            }
            popup.Score = Make("ScoreIcon", root.transform);
            popup.Flower = Make("FlowerIcon", root.transform);
            popup.Star = Make("StarIcon", root.transform);
            popup.ClearAll = Make("ClearAllIcon", root.transform);
            popup.Acorn = Make("AcornIcon", root.transform);
            popup.GoalTextOneLine = Make("GoalTextOneLine", root.transform);
            Make("Text", popup.GoalTextOneLine.transform).AddComponent<TextMesh>();
            popup.GoalTextTwoLine = Make("GoalTextTwoLine", root.transform);
            Make("TextLine_1", popup.GoalTextTwoLine.transform).AddComponent<TextMesh>();
            Make("TextLine_2", popup.GoalTextTwoLine.transform).AddComponent<TextMesh>();

            GameObject friends = Make("FriendsOnLevel", root.transform);
            FriendsOnLevel friendsOnLevel = friends.AddComponent<FriendsOnLevel>();
            friendsOnLevel.TopContainer = Make("Top", friends.transform);
            friendsOnLevel.MiddleContainer = Make("Middle", friends.transform);
            friendsOnLevel.BottomContainer = Make("Bottom", friends.transform);
            popup.friendsOnLevel = friendsOnLevel;

            for (int i = 0; i < 3; i++)
            {
                GameObject slot = Make("Boost" + (i + 1), root.transform);
                slot.transform.localPosition = new Vector3(i - 1, -2, 0);
                Make("Quantity", slot.transform).AddComponent<TextMesh>();
                Make("Checkbox", slot.transform).AddComponent<UICheckbox>();
                Make("Lock", slot.transform);
                Make("BoosterBG", slot.transform);
                Make("BoosterBG_Locked", slot.transform);
                Make("FlatBG_GUI", slot.transform);
                slot.AddComponent<BoostCheckbox>();
            }
            return popup;
        }

        private static GameObject Make(string name, Transform parent, bool active = true)
        {
            GameObject g = new GameObject(name);
            g.transform.parent = parent;
            g.SetActive(active);
            return g;
        }
    }
}
