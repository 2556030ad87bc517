/*
 * Builds the world scene for tests on top of the running game host. Load waits for the start-up
 * flow's scene, marks the daily bonus as claimed and switches to "world". It then creates the root
 * objects and wires their components and fields, and steps frames until MainMenu.worlds has a
 * current world. GameModePopup, Checkbox and LevelPopup build the hidden popups and settings
 * checkboxes that Load hands to the menu and settings. Button is meant for use after Load, once
 * the map's level buttons exist.
 */
using Tests.Game;
using Tests.Gameplay;
using Tests.Tutorials;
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
            // Either "game_scene" or "locker_room" counts as start-up having loaded its scene.
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene" || Application.loadedLevelName == "locker_room"), "start-up did not load its scene");
            // Today's bonus counts as claimed: the daily bonus window is a job of its own.
            AdventureFrameworkGrandWizard.Instance.user.DailyBonus = 0;
            // The objects below are made only after this switch and one frame, so they are created
            // once "world" is the loaded level.
            Application.LoadLevel("world");
            EngineHost.RunFrame();
            Assert.Equal("world", Application.loadedLevelName);

            GameObject camera = GameHost.Child(null, "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();

            GameObject background = GameHost.Child(null, "Background");
            // Each of the five background types gets a child named by its enum text, for example
            // "EPIC_FOREST".
            foreach (BackgroundType type in new[] { BackgroundType.EPIC_FOREST, BackgroundType.WINDMILL_FOREST, BackgroundType.CASTLE_HILL, BackgroundType.ROCKY_MOUNTAIN, BackgroundType.CREEPY_TOWN })
            {
                GameHost.Child(background, type.ToString());
            }
            // The error text object is created inactive.
            GameHost.Child(background, "Error", false).AddComponent<GUIText>();
            background.AddComponent<Background>();

            GameObject owl = GameHost.Child(null, "DawnOwl");
            // The owl's text bubble is an inactive child of the owl.
            owl.AddComponent<DawnOwl>().TextBubble = GameHost.Child(owl, "TextBubble", false);

            // The tutorial objects are built by WorldTutorialScene, and nothing it returns is kept
            // here.
            WorldTutorialScene.Manager();

            GameObject settingsObject = GameHost.Child(null, "SettingsMenu");
            SettingsMenu settings = settingsObject.AddComponent<SettingsMenu>();
            // Both checkboxes report to the settings object itself, through ToggleMusic and
            // ToggleSound.
            settings.musicButton = Checkbox("MusicButton", settingsObject, "ToggleMusic");
            settings.soundButton = Checkbox("SoundButton", settingsObject, "ToggleSound");

            GameHost.Child(null, "BoostManager").AddComponent<BoostHandler>();

            GameObject menuObject = GameHost.Child(null, "MainMenu");
            MainMenu menu = menuObject.AddComponent<MainMenu>();
            menu.gameModePopup = GameModePopup();
            // The level popup gets the highscore popup built by GameScene.Highscores.
            menu.popup = LevelPopup(GameScene.Highscores(null));
            menu.mainGUI = GameHost.Child(null, "MainGUI");
            menu.leftArrow = GameHost.Child(menu.mainGUI, "LeftArrow");
            menu.rightArrow = GameHost.Child(menu.mainGUI, "RightArrow");
            // The daily bonus window and the spin popup start inactive.
            menu.DailyBonusWindow = GameHost.Child(null, "DailyBonus", false).AddComponent<DailyBonus>();
            menu.CanSpinPopup = GameHost.Child(null, "CanSpinPopup", false).AddComponent<CanSpinPopup>();
            // The avatar prefab: an asset outside the scene, like the inactive template here.
            menu.avatar = GameHost.Child(null, "Avatar", false);
            menu.avatar.AddComponent<Avatar>();

            // The map counts as built once MainMenu.worlds and its CurrentWorld are both set,
            // within the bound of 5 passed to RunUntil. One more frame then runs before the menu
            // is returned.
            Assert.True(GameHost.RunUntil(() => MainMenu.worlds != null && MainMenu.worlds.CurrentWorld != null, 5), "the map was not built");
            EngineHost.RunFrame();
            return menu;
        }

        /// <summary>The level buttons of the focused world, by level number.</summary>
        public static LevelButton Button(int level)
        {
            // This is a linear scan over the found LevelButtons. FindObjectsOfType returns only
            // active objects, so hidden buttons are never matched.
            foreach (LevelButton button in UnityEngine.Object.FindObjectsOfType<LevelButton>())
            {
                if (button.LevelIndex == level)
                {
                    // The first button with that index wins, and null is returned when none
                    // matches.
                    return button;
                }
            }
            return null;
        }

        /// <summary>The hidden game-mode popup: its icon, goal texts and the close button sending Close.</summary>
        private static GameModeUnlockedPopup GameModePopup()
        {
            GameObject root = new GameObject("GameModeUnlockedPopup");
            // The root is deactivated before its components are added, so Unity does not run their
            // Awake until the popup is shown.
            root.SetActive(false);
            GameModeUnlockedPopup popup = root.AddComponent<GameModeUnlockedPopup>();
            popup.icon = GameHost.Child(root, "Icon").AddComponent<UISprite>();
            popup.info = GameHost.Child(root, "Info").AddComponent<TextMesh>();
            popup.description1 = GameHost.Child(root, "Description1").AddComponent<TextMesh>();
            popup.description2 = GameHost.Child(root, "Description2").AddComponent<TextMesh>();
            UIButtonMessage close = GameHost.Child(root, "CloseButton").AddComponent<UIButtonMessage>();
            // The close button sends "Close" to the popup root, which is where
            // GameModeUnlockedPopup lives.
            close.target = root;
            close.functionName = "Close";
            return popup;
        }

        /// <summary>A settings checkbox telling the menu its state, with the off icon the menu switches.</summary>
        private static UICheckbox Checkbox(string name, GameObject receiver, string functionName)
        {
            // The checkbox is a child of its receiver and carries an inactive "OffIcon_GUI" child.
            GameObject button = GameHost.Child(receiver, name);
            GameHost.Child(button, "OffIcon_GUI", false);
            UICheckbox checkbox = button.AddComponent<UICheckbox>();
            checkbox.eventReceiver = receiver;
            checkbox.functionName = functionName;
            return checkbox;
        }

        /// <summary>
        /// Builds the inactive level popup with its texts, star sprites, goal icons, friends list
        /// and three boost slots.
        /// </summary>
        private static LevelPopup LevelPopup(HighscorePopup highscores)
        {
            GameObject root = GameHost.Child(null, "LevelPopup", false);
            LevelPopup popup = root.AddComponent<LevelPopup>();
            popup.HighscorePopup = highscores;
            popup.LevelName = GameHost.Child(root, "LevelName").AddComponent<TextMesh>();
            // There are three target-score slots and three stars. Their names are 1-based, so i =
            // 0 gives "TargetScore1" and "Star1".
            popup.TargetScore = new GameObject[3];
            popup.Stars = new UISprite[3];
            for (int i = 0; i < 3; i++)
            {
                popup.TargetScore[i] = GameHost.Child(root, "TargetScore" + (i + 1));
                GameHost.Child(popup.TargetScore[i], "Text").AddComponent<TextMesh>();
                popup.Stars[i] = GameHost.Child(root, "Star" + (i + 1)).AddComponent<UISprite>();
            }
            popup.Score = GameHost.Child(root, "ScoreIcon");
            popup.Flower = GameHost.Child(root, "FlowerIcon");
            popup.Star = GameHost.Child(root, "StarIcon");
            popup.ClearAll = GameHost.Child(root, "ClearAllIcon");
            popup.Acorn = GameHost.Child(root, "AcornIcon");
            // The one-line goal has a single "Text" mesh, while the two-line goal has "TextLine_1"
            // and "TextLine_2".
            popup.GoalTextOneLine = GameHost.Child(root, "GoalTextOneLine");
            GameHost.Child(popup.GoalTextOneLine, "Text").AddComponent<TextMesh>();
            popup.GoalTextTwoLine = GameHost.Child(root, "GoalTextTwoLine");
            GameHost.Child(popup.GoalTextTwoLine, "TextLine_1").AddComponent<TextMesh>();
            GameHost.Child(popup.GoalTextTwoLine, "TextLine_2").AddComponent<TextMesh>();

            // FriendsOnLevel gets its top, middle and bottom containers as children of its own
            // object.
            GameObject friends = GameHost.Child(root, "FriendsOnLevel");
            FriendsOnLevel friendsOnLevel = friends.AddComponent<FriendsOnLevel>();
            friendsOnLevel.TopContainer = GameHost.Child(friends, "Top");
            friendsOnLevel.MiddleContainer = GameHost.Child(friends, "Middle");
            friendsOnLevel.BottomContainer = GameHost.Child(friends, "Bottom");
            popup.friendsOnLevel = friendsOnLevel;

            for (int i = 0; i < 3; i++)
            {
                GameObject slot = GameHost.Child(root, "Boost" + (i + 1));
                // The x position is i - 1, so the slots sit at -1, 0 and 1 on a row at y = -2.
                slot.transform.localPosition = new Vector3(i - 1, -2, 0);
                GameHost.Child(slot, "Quantity").AddComponent<TextMesh>();
                GameHost.Child(slot, "Checkbox").AddComponent<UICheckbox>();
                GameHost.Child(slot, "Lock");
                GameHost.Child(slot, "BoosterBG");
                GameHost.Child(slot, "BoosterBG_Locked");
                GameHost.Child(slot, "FlatBG_GUI");
                // BoostCheckbox is added only after the slot's children are in place.
                slot.AddComponent<BoostCheckbox>();
            }
            return popup;
        }
    }
}
