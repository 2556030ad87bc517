using Tests.Game;
using UnityEngine;

namespace Tests.Tutorials
{
    /// <summary>
    /// Makes the world map's tutorial objects as its scene holds them (a scene is not written): the
    /// main camera, the tutorial manager with its speech bubble, the popup of one tutorial, and the
    /// map with its booster popup, with the fields the scripts read.
    /// </summary>
    public static class WorldTutorialScene
    {
        /// <summary>The tutorial manager (kept across scenes, as it keeps itself); made once per engine.</summary>
        public static TutorialManager Manager()
        {
            TutorialManager manager = Object.FindObjectOfType<TutorialManager>();
            if (manager != null)
            {
                return manager;
            }
            GameObject root = new GameObject("TutorialManager");
            root.SetActive(false);
            manager = root.AddComponent<TutorialManager>();
            manager.bubbleAnchor = GameHost.Child(root, "BubbleAnchor").AddComponent<UIAnchor>();
            manager.tutorialBubble = GameHost.Child(manager.bubbleAnchor.gameObject, "Bubble");
            GameHost.Child(manager.tutorialBubble, "TextBox").AddComponent<BoxCollider>();
            GameObject text = GameHost.Child(manager.bubbleAnchor.gameObject, "BubbleText");
            manager.bubbleText = text.AddComponent<BubbleText>();
            manager.bubbleText.text = text.AddComponent<TextMesh>();
            manager.bubbleText.textBox = manager.tutorialBubble.transform.Find("TextBox").GetComponent<BoxCollider>();
            root.SetActive(true);
            return manager;
        }

        /// <summary>The world scene's objects: camera, manager, the popup of the given tutorial, and the map.</summary>
        public static MainMenu Make(TutorialInvokeTypes tutorial)
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Manager();
            TutorialPopup popup = new GameObject("TutorialPopup").AddComponent<TutorialPopup>();
            popup.tutorialType = tutorial;
            popup.lerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            GameObject map = new GameObject("MainMenu");
            MainMenu menu = map.AddComponent<MainMenu>();
            // The map's own start-up (daily bonus, worlds, music) is the world map's; here it only
            // hands itself to the tutorial manager.
            menu.enabled = false;
            GameObject booster = GameHost.Child(map, "UnlockedBoosterPopup", false);
            menu.boosterPopup = booster.AddComponent<UnlockedBoosterPopup>();
            menu.boosterPopup.BoosterIconContainer = GameHost.Child(booster, "Icons");
            menu.boosterPopup.BoosterTitle = GameHost.Child(booster, "BoosterTitle").AddComponent<TextMesh>();
            menu.boosterPopup.Title1 = GameHost.Child(booster, "Title1").AddComponent<TextMesh>();
            menu.boosterPopup.Title2 = GameHost.Child(booster, "Title2").AddComponent<TextMesh>();
            menu.boosterPopup.Description = GameHost.Child(booster, "Description").AddComponent<TextMesh>();
            return menu;
        }
    }
}
