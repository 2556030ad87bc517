/*
 * Builds the dream machine's object tree and returns the SlotMachine that drives it. A camera
 * tagged MainCamera and the sound player are made first. The DreamMachine root then stays inactive
 * while its fields are wired: its child objects, a spin button that messages the root, and three
 * reels, each with four icons, a spinner carrying an Animation, and effects. A SlotMachine that
 * points at the machine comes last. The root is activated only at the end, so the components wake
 * with every reference already set.
 */
using Tests.Economy;
using Tests.Game;
using Tests.Tutorials;
using UnityEngine;

namespace Tests.DreamMachine
{
    /// <summary>
    /// Makes the locker room's dream machine as its scene holds it (a scene is not written): the
    /// machine with its three reels and icons, its effects, its spin button, the slot that spins
    /// it, the camera, the sound player and the tutorial bubble, with the fields the scripts read.
    /// </summary>
    public static class MachineScene
    {
        public static SlotMachine Make()
        {
            // The MainCamera tag is what Camera.main looks up, so scripts that use Camera.main
            // find this camera.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            EconomyScene.SoundPlayer();
            GameObject root = new GameObject("DreamMachine");
            // Unity does not call Awake or OnEnable on the components of an inactive object, so
            // none of them run before the fields below are filled.
            root.SetActive(false);
            global::DreamMachine machine = root.AddComponent<global::DreamMachine>();
            machine.shapes = new BlendShapeControl[0];
            machine.smoke = GameHost.Child(root, "Smoke").transform;
            machine.owl = GameHost.Child(root, "Owl");
            machine.avatarSystem = GameHost.Child(root, "Avatar").AddComponent<Avatar>();
            machine.avatarSystem.Textures = new[] { new GameObject("AvatarTexture") };
            machine.avatarSystem.Extras = new GameObject[0];
            machine.winMessage = GameHost.Child(root, "WinMessage").AddComponent<TutorialPopup>();
            machine.winMessage.lerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            WorldTutorialScene.Manager();
            machine.canSpinEffects = new GameObject[0];
            machine.canSpinObjects = new GameObject[0];
            machine.cantSpinObjects = new GameObject[0];
            GameObject button = GameHost.Child(root, "SpinButton");
            machine.ButtonRenderer = button.AddComponent<Renderer>();
            UIButtonMessage press = button.AddComponent<UIButtonMessage>();
            press.target = root;
            // A click sends ButtonPressed to the root, which is where the DreamMachine component
            // receives it.
            press.functionName = "ButtonPressed";
            machine.clickEffect = GameHost.Child(root, "ClickEffect").AddComponent<ParticleSystem>();
            machine.winEffect = GameHost.Child(root, "WinEffect");
            machine.loseEffect = GameHost.Child(root, "LoseEffect");
            machine.winObjectContainer = GameHost.Child(root, "WinObject");
            machine.FailToggleFx = GameHost.Child(root, "FailFx");
            // The reels are filled in order, so reels[i] is the object named Reel plus i.
            machine.reels = new MachineReel[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject r = GameHost.Child(root, "Reel" + i);
                MachineReel reel = r.AddComponent<MachineReel>();
                reel.bodyIcon = GameHost.Child(r, "Body", false);
                reel.headIcon = GameHost.Child(r, "Head", false);
                reel.boostIcon = GameHost.Child(r, "Boost", false);
                reel.dustIcon = GameHost.Child(r, "Dust", false);
                reel.spinner = GameHost.Child(r, "Spinner");
                reel.spinnerAnimation = reel.spinner.AddComponent<Animation>();
                reel.winEffect = GameHost.Child(r, "WinEffect", false);
                reel.splashEffect = GameHost.Child(r, "Splash").AddComponent<ParticleSystem>();
                machine.reels[i] = reel;
            }
            SlotMachine slot = GameHost.Child(root, "Slot").AddComponent<SlotMachine>();
            slot.machine = machine;
            // Activating the root here runs the deferred Awake and OnEnable calls, now with every
            // reference in place.
            root.SetActive(true);
            return slot;
        }
    }
}
