// Stand-in for Unity's Standard Assets (CrossPlatformInput): the virtual buttons and axes that on-screen controls, the host or a test set.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, int> pressedFrames = new Dictionary<string, int>();
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetButton(string name)
        {
            return held.Contains(name);
        }

        /// <summary>As Unity's virtual buttons: true in the frame after the one it was pressed in.</summary>
        public static bool GetButtonDown(string name)
        {
            return pressedFrames.TryGetValue(name, out var frame) && frame == Time.frameCount - 1;
        }

        public static float GetAxis(string name)
        {
            return axes.TryGetValue(name, out var value) ? value : 0;
        }

        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }
    }

    /// <summary>An on-screen button's link to its virtual button.</summary>
    public class ButtonHandler : MonoBehaviour
    {
    }
}
