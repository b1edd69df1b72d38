// Stand-in for Unity's engine (Animator, Material): the members the avatar's parts call, state only.
namespace UnityEngine
{
    public partial class Animator
    {
        public bool applyRootMotion { get; set; }

        public void SetInteger(int id, int value)
        {
            parameters[id] = value;
        }
    }

    public partial class Material
    {
        /// <summary>-1: the shader's queue; 3000 and above: drawn as transparent.</summary>
        public int renderQueue { get; set; } = -1;
    }
}
