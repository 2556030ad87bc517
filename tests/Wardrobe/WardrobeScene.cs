using System.Collections.Generic;
using Tests.Economy;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Wardrobe
{
    /// <summary>
    /// Makes the locker room's wardrobe (with the avatar it dresses, the confirm popup it buys
    /// through and the camera it pans out with) and the seasonal gift chests as their scenes hold
    /// them (a scene is not written), with the fields the scripts read; and brings a player who has
    /// won level 1 into the locker room.
    /// </summary>
    public static class WardrobeScene
    {
        /// <summary>A new player who won level 1 and launched again, signed in, in the locker room.</summary>
        public static AdventureFrameworkGrandWizard SignInToTheLockerRoom()
        {
            GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            LevelService.UpdateLevel(1, 3, 1000);
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore, 2));
            AdventureFrameworkGrandWizard wizard = GameHost.Start(Application.persistentDataPath);
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && !LevelService.Loading && Application.loadedLevelName == "locker_room", 5));
            return wizard;
        }

        /// <summary>An avatar as the scene places one: the own player's unless told otherwise.</summary>
        public static Avatar Avatar(string name)
        {
            Avatar avatar = new GameObject(name).AddComponent<Avatar>();
            avatar.Textures = new[] { new GameObject("AvatarTexture") };
            avatar.Extras = new GameObject[0];
            return avatar;
        }

        /// <summary>The wardrobe, closed (inactive) until the camera reaches it.</summary>
        public static global::Wardrobe Wardrobe()
        {
            EconomyScene.SoundPlayer();
            GameObject root = new GameObject("Wardrobe");
            root.SetActive(false);
            global::Wardrobe wardrobe = root.AddComponent<global::Wardrobe>();
            wardrobe.avatarSystem = Avatar("WardrobeAvatar");
            wardrobe.MainAvatar = Avatar("MainAvatar");
            wardrobe.MachineAvatar = Avatar("MachineAvatar");
            wardrobe.swipeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            wardrobe.wobbleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            wardrobe.QuestionmarkBodyIcon = GameHost.Child(root, "QuestionmarkBody");
            wardrobe.QuestionMarkHead = GameHost.Child(root, "QuestionmarkHead");
            wardrobe.changeClothesParticles = GameHost.Child(root, "ChangeClothesParticles");
            wardrobe.particlePosition = GameHost.Child(root, "ParticlePosition");
            wardrobe.CoinHolder = GameHost.Child(root, "CoinHolder", false);
            wardrobe.outOfBoundsRight = GameHost.Child(root, "OutOfBoundsRight").transform;
            wardrobe.rightBodyPosition = GameHost.Child(root, "RightBody").transform;
            wardrobe.leftBodyPosition = GameHost.Child(root, "LeftBody").transform;
            wardrobe.outOfBoundsLeft = GameHost.Child(root, "OutOfBoundsLeft").transform;
            wardrobe.leftHeadPosition = GameHost.Child(root, "LeftHead").transform;
            wardrobe.rightHeadPosition = GameHost.Child(root, "RightHead").transform;
            wardrobe.HeadLocks = new[] { GameHost.Child(root, "HeadLock0", false), GameHost.Child(root, "HeadLock1", false) };
            wardrobe.BodyLocks = new[] { GameHost.Child(root, "BodyLock0", false), GameHost.Child(root, "BodyLock1", false) };
            wardrobe.TextFrameHead = Frames(root, "TextFrameHead");
            wardrobe.TextFrameBody = Frames(root, "TextFrameBody");
            wardrobe.ConfirmPopup = EconomyScene.ConfirmPopup();
            GameObject camera = new GameObject("LockerRoomCamera") { tag = "MainCamera" };
            wardrobe.lockerRoomCamera = camera.AddComponent<Camera>();
            LockerRoom lockerRoom = camera.AddComponent<LockerRoom>();
            // Only its pan out of the wardrobe is used; the rest of the room is not made.
            lockerRoom.enabled = false;
            lockerRoom.avatarSystem = wardrobe.MainAvatar.gameObject;
            lockerRoom.WardrobeCamera = wardrobe;
            CameraPosition outside = GameHost.Child(camera, "OutsideWardrobe").AddComponent<CameraPosition>();
            outside.buttons = new GameObject[0];
            lockerRoom.positions = new List<CameraPosition> { outside };
            return wardrobe;
        }

        /// <summary>A seasonal chest, ChristmasPopup or HalloweenPopup (their fields are the same), shown once Show has run.</summary>
        public static T ChestPopup<T>() where T : Component
        {
            GameObject root = Chest(typeof(T).Name);
            dynamic popup = root.AddComponent<T>();
            popup.AvatarTween = root.transform.Find("Avatar").GetComponent<TweenScale>();
            popup.ChestGlow = root.transform.Find("ChestGlow").GetComponent<ParticleSystem>();
            popup.ChestAnimation = root.transform.Find("Chest").GetComponent<Animation>();
            popup.FrameTextArray = Children(root, "FrameText0", "FrameText1", "FrameText2");
            popup.ButtonTextArray = Children(root, "ButtonText0", "ButtonText1");
            popup.BackgroundFade = root.transform.Find("BackgroundFade").gameObject;
            popup.Button = root.transform.Find("Button").gameObject;
            root.SetActive(true);
            return popup;
        }

        /// <summary>A chest popup's parts (inactive): its closing tween on the root, before the avatar's tween, then the texts, fade and button.</summary>
        private static GameObject Chest(string name)
        {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            TweenScale close = root.AddComponent<TweenScale>();
            close.enabled = false;
            close.duration = 0.1f;
            TweenScale avatarTween = GameHost.Child(root, "Avatar").AddComponent<TweenScale>();
            avatarTween.enabled = false;
            avatarTween.delay = 0.1f;
            GameHost.Child(root, "FrameText0");
            GameHost.Child(root, "FrameText1", false);
            GameHost.Child(root, "FrameText2", false);
            GameHost.Child(root, "ButtonText0");
            GameHost.Child(root, "ButtonText1", false);
            GameHost.Child(root, "ChestGlow").AddComponent<ParticleSystem>();
            GameHost.Child(root, "Chest").AddComponent<Animation>();
            GameHost.Child(root, "BackgroundFade");
            GameHost.Child(root, "Button").AddComponent<BoxCollider>();
            return root;
        }

        private static GameObject[] Children(GameObject root, params string[] names)
        {
            return System.Array.ConvertAll(names, n => root.transform.Find(n).gameObject);
        }

        /// <summary>The three text frames of a row: won in the machine now, later, or bought (name and price).</summary>
        private static GameObject[] Frames(GameObject root, string name)
        {
            GameObject[] frames = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                frames[i] = GameHost.Child(root, name + i, false);
                GameHost.Child(frames[i], "Frame_Text").AddComponent<TextMesh>();
            }
            GameHost.Child(frames[2], "CoinText").AddComponent<TextMesh>();
            return frames;
        }
    }
}
