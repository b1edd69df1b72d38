// Stand-in for Unity's engine (Gizmos, TextAlignment, SystemInfo): not the engine, only the members the game calls.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}

namespace UnityEngine
{
    public enum TextAlignment
    {
        Left,
        Center,
    }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>This device's id (a setting: the host and the tests may set it).</summary>
        public static string deviceUniqueIdentifier { get; set; } = System.Environment.MachineName + "-device";
    }
}
