// Stand-in for Unity's engine (Input, KeyCode): keys and the pointer come from the host's commands or a test's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        B = 98,
        L = 108,
        S = 115,
        Keypad5 = 261,
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> pressedFrames = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses the key: GetKeyDown answers true during the next frame stepped.</summary>
        public static void PressKey(KeyCode key)
        {
            pressedFrames[key] = Time.frameCount + 1;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressedFrames.TryGetValue(key, out var frame) && frame == Time.frameCount;
        }
    }
}
