// Stand-in for Unity's engine (Sprite): art holds state only.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
