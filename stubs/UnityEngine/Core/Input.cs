// Stands in for the Unity engine: Input; this host has no keyboard, mouse or touch screen: only a key the host presses is down, for one frame,
// and the touch the host makes (EngineHost.TouchDown/TouchMove/TouchUp) is on the screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();

        /// <summary>
        /// mousePosition is always the origin in this stub, whereas Unity gives the mouse's current
        /// position in pixels.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        internal static readonly List<Touch> s_Touches = new List<Touch>();

        public static int touchCount { get { return s_Touches.Count; } }

        public static Touch[] touches { get { return s_Touches.ToArray(); } }

        public static Touch GetTouch(int index) { return touches[index]; }

        public static bool GetKey(KeyCode key) { return s_Pressed.Contains(key); }

        public static bool GetKey(string name) { return false; }

        public static bool GetKeyDown(KeyCode key) { return s_Pressed.Contains(key); }

        public static bool GetMouseButton(int button) { return false; }

        public static bool GetMouseButtonDown(int button) { return false; }

        public static bool GetMouseButtonUp(int button) { return false; }

        /// <summary>
        /// Every axis reads 0 here, whatever its name; Unity returns the named axis's current input
        /// value.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }

        public static void ResetInputAxes() { }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
        A = 97, C = 99, E = 101, L = 108, N = 110, O = 111, Q = 113, V = 118, W = 119, X = 120, Z = 122,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Home = 278,
        F11 = 292, F12 = 293,
        Menu = 319
    }
}
