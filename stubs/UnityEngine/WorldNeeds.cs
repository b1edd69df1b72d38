// Stand-in for Unity's engine: members the match's world needs that the stand-in's files lack yet (to be merged
// into them by hand).
namespace UnityEngine
{
    public static class WorldNeeds
    {
        extension(Camera)
        {
            /// <summary>The camera tagged "MainCamera".</summary>
            public static Camera main
            {
                get { return GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>(); }
            }
        }
    }
}
