// Stand-in for Unity's engine (Camera, Screen): a pixel-perfect camera whose screen origin is its own position; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position - transform.position;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
    }

    /// <summary>The screen's width in pixels (a setting: the host and the tests may set it).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width }; }
        }
    }
}
