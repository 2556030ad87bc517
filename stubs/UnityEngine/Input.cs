// Stands in for the game engine: input, screen, time, log and platform facts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Input for the current frame: only what EngineHost set (a key press, the pointer); the "Fire1" button follows the pointer, as the left mouse button and touches do.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static Vector3 pointer;
        internal static bool pointerDown;
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static bool isDown;
        static bool wasDown;

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
            wasDown = isDown;
            isDown = pointerDown;
            mousePosition = pointer;
        }

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetKeyDown(string name)
        {
            KeyCode key;
            return Enum.TryParse(name, true, out key) && down.Contains(key);
        }

        public static bool GetMouseButtonDown(int button) { return button == 0 && isDown && !wasDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !isDown && wasDown; }
        /// <summary>
        /// Any name but "Fire1" gives false here, whereas Unity throws for a button that is not set
        /// up in its Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttonName == "Fire1" && isDown; }
        public static bool GetButtonDown(string buttonName) { return buttonName == "Fire1" && GetMouseButtonDown(0); }
        public static bool GetButtonUp(string buttonName) { return buttonName == "Fire1" && GetMouseButtonUp(0); }
        public static Touch[] touches { get { return isDown ? new[] { new Touch { pos = mousePosition } } : new Touch[0]; } }
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        internal Vector2 pos;

        public Vector2 position { get { return pos; } }
        public int fingerId { get { return 0; } }
    }

    /// <summary>Keys.</summary>
    public enum KeyCode
    {
        Escape = 27,
        P = 112
    }

    /// <summary>A 1280×720 screen.</summary>
    public static class Screen
    {
        /// <summary>
        /// The size is fixed in this stub, whereas Unity gives the real screen or window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    /// <summary>Screen orientations.</summary>
    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    /// <summary>Frame time: wall clock scaled by timeScale.</summary>
    public static class Time
    {
        internal static float t;
        internal static float dt;

        /// <summary>
        /// This gives frame time even inside FixedUpdate, where Unity gives the fixed step's time.
        /// </summary>
        public static float time { get { return t; } }
        public static float deltaTime { get { return EngineHost.inFixed ? fixedDeltaTime : dt; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>Log lines go to EngineHost.LogHandler.</summary>
    public static class Debug
    {
        public static void Log(object message) { EngineHost.Log(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Log("Warning: " + (message ?? "Null")); }
        public static void LogError(object message) { Log("Error: " + (message ?? "Null")); }

        /// <summary>
        /// Nothing is drawn here, whereas Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }

    /// <summary>Network states.</summary>
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    /// <summary>Platforms.</summary>
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsWebPlayer = 5,
        IPhonePlayer = 8,
        Android = 11
    }

    /// <summary>Languages.</summary>
    public enum SystemLanguage
    {
        English = 10,
        Swedish = 35
    }
}
