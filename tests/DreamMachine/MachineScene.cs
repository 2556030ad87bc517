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
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            // The scene's sound player, made from the game's view of it.
            Object.Instantiate(Resources.Load("Audio/AudioManager_object")).name = "AudioManager";
            GameObject root = new GameObject("DreamMachine");
            root.SetActive(false);
            global::DreamMachine machine = root.AddComponent<global::DreamMachine>();
            machine.shapes = new BlendShapeControl[0];
            machine.smoke = Child(root, "Smoke").transform;
            machine.owl = Child(root, "Owl");
            machine.avatarSystem = Child(root, "Avatar").AddComponent<Avatar>();
            machine.avatarSystem.Textures = new[] { new GameObject("AvatarTexture") };
            machine.avatarSystem.Extras = new GameObject[0];
            machine.winMessage = Child(root, "WinMessage").AddComponent<TutorialPopup>();
            machine.winMessage.lerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            GameObject tutorials = new GameObject("TutorialManager");
            tutorials.SetActive(false);
            TutorialManager bubble = tutorials.AddComponent<TutorialManager>();
            bubble.bubbleAnchor = Child(bubble.gameObject, "BubbleAnchor").AddComponent<UIAnchor>();
            bubble.tutorialBubble = Child(bubble.bubbleAnchor.gameObject, "Bubble");
            bubble.bubbleText = Child(bubble.bubbleAnchor.gameObject, "BubbleText").AddComponent<BubbleText>();
            bubble.bubbleText.text = bubble.bubbleText.gameObject.AddComponent<TextMesh>();
            bubble.bubbleText.textBox = Child(bubble.tutorialBubble, "TextBox").AddComponent<BoxCollider>();
            tutorials.SetActive(true);
            machine.canSpinEffects = new GameObject[0];
            machine.canSpinObjects = new GameObject[0];
            machine.cantSpinObjects = new GameObject[0];
            GameObject button = Child(root, "SpinButton");
            machine.ButtonRenderer = button.AddComponent<Renderer>();
            UIButtonMessage press = button.AddComponent<UIButtonMessage>();
            press.target = root;
            press.functionName = "ButtonPressed";
            machine.clickEffect = Child(root, "ClickEffect").AddComponent<ParticleSystem>();
            machine.winEffect = Child(root, "WinEffect");
            machine.loseEffect = Child(root, "LoseEffect");
            machine.winObjectContainer = Child(root, "WinObject");
            machine.FailToggleFx = Child(root, "FailFx");
            machine.reels = new MachineReel[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject r = Child(root, "Reel" + i);
                MachineReel reel = r.AddComponent<MachineReel>();
                reel.bodyIcon = Child(r, "Body", false);
                reel.headIcon = Child(r, "Head", false);
                reel.boostIcon = Child(r, "Boost", false);
                reel.dustIcon = Child(r, "Dust", false);
                reel.spinner = Child(r, "Spinner");
                reel.spinnerAnimation = reel.spinner.AddComponent<Animation>();
                reel.winEffect = Child(r, "WinEffect", false);
                reel.splashEffect = Child(r, "Splash").AddComponent<ParticleSystem>();
                machine.reels[i] = reel;
            }
            SlotMachine slot = Child(root, "Slot").AddComponent<SlotMachine>();
            slot.machine = machine;
            root.SetActive(true);
            return slot;
        }

        private static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject g = new GameObject(name);
            g.transform.parent = parent.transform;
            g.SetActive(active);
            return g;
        }
    }
}
