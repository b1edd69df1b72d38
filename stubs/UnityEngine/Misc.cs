// Stand-in for Unity's engine (Animator hashes, Gizmos, AudioClip): not the engine, only the members the game calls.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public sealed class AudioClip : Object
    {
    }
}

namespace UnityEngine
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right,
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
