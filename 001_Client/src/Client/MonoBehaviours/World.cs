using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The game scene's map: its corner (x left, z bottom) is the origin of the server's coordinates and the zones'.
    /// </summary>
    public class World : MonoBehaviour
    {
        public float left;
        public float bottom;
    }
}
