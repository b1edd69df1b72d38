// Stand-in for Unity's engine (Input, KeyCode, Touch): keys and the pointer come from the host's commands or a test's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        A = 97,
        B = 98,
        D = 100,
        E = 101,
        F = 102,
        L = 108,
        P = 112,
        S = 115,
        T = 116,
        V = 118,
        W = 119,
        Y = 121,
        Keypad5 = 261,
        F6 = 287,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> pressedFrames = new Dictionary<KeyCode, int>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>The fingers on the screen.</summary>
        public static Touch[] touches { get; set; } = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }

        /// <summary>Presses the key: GetKeyDown answers true during the next frame stepped.</summary>
        public static void PressKey(KeyCode key)
        {
            pressedFrames[key] = Time.frameCount + 1;
        }

        internal static void Reset()
        {
            pressedFrames.Clear();
        }

        /// <summary>Holds the key down (GetKey) until it is set up again.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressedFrames.TryGetValue(key, out var frame) && frame == Time.frameCount;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key) || GetKeyDown(key);
        }

        /// <summary>As Unity's default axes, from the held keys: Horizontal A/D, Vertical S/W.</summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return Axis(KeyCode.D) - Axis(KeyCode.A);
                case "Vertical":
                    return Axis(KeyCode.W) - Axis(KeyCode.S);
            }
            return 0;
        }

        static float Axis(KeyCode key)
        {
            return GetKey(key) ? 1 : 0;
        }

        /// <summary>As on a phone, touches stand for the left mouse button.</summary>
        public static bool GetMouseButton(int button)
        {
            return button == 0 && touchCount > 0;
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }
}
