using Tests.Game;
using Tests.Gameplay;
using UnityEngine;

namespace Tests.Tutorials
{
    /// <summary>
    /// Makes the tutorial objects of a level's scene (a scene is not written) beside the level that
    /// GameScene starts: the level help popup LevelData opens, and the aim tutorial as
    /// InputTutorialLoader loads it on level one.
    /// </summary>
    public static class LevelTutorialScene
    {
        /// <summary>
        /// The hidden level help popup, handed to the level: its objective frame is shown (the popup
        /// hides it when it closes), its two tweens open (group 0) and close (group 1) it.
        /// </summary>
        public static LevelHelpPopup LevelHelp(LevelData level)
        {
            GameObject root = new GameObject("LevelHelp");
            root.SetActive(false);
            LevelHelpPopup help = root.AddComponent<LevelHelpPopup>();
            help.TextFrames = new[] { GameHost.Child(root, "Frame0").AddComponent<TextMesh>(), GameHost.Child(root, "Frame1").AddComponent<TextMesh>() };
            help.ObjectivePopup = GameHost.Child(root, "ObjectivePopup");
            help.ObjectivePopup.AddComponent<TweenScale>();
            GameHost.Child(help.ObjectivePopup, "Close").AddComponent<TweenScale>().tweenGroup = 1;
            help.anchor = GameHost.Child(root, "Anchor").AddComponent<UIAnchor>();
            help.AvatarSystem = GameScene.AvatarTemplate(root);
            help.DeathParticle = GameHost.Child(root, "DeathParticle", false);
            level.levelHelpGUI = root;
            return help;
        }

        /// <summary>The aim tutorial, under the HUD camera as the loader puts it.</summary>
        public static AimTutorial AimTutorial()
        {
            return Loaded("Tutorials/AimTutorial").GetComponent<AimTutorial>();
        }

        /// <summary>The flower-pop bonus tutorial, which the loader puts under the HUD camera on level three in variant b.</summary>
        public static FlowerPopBonusTutorial FlowerPopBonus()
        {
            return Loaded("Tutorials/FlowerPopBonus").GetComponent<FlowerPopBonusTutorial>();
        }

        /// <summary>The level's "mask" aid, showing the cannon through the mask.</summary>
        public static void CannonMask()
        {
            new GameObject("Mask").AddComponent<DarkenAndHighlightChildren>().MaskCannon = true;
        }

        private static GameObject Loaded(string path)
        {
            GameObject loaded = (GameObject)Object.Instantiate(Resources.Load(path));
            loaded.transform.parent = GameObject.Find("GUI Camera").transform;
            return loaded;
        }
    }
}
