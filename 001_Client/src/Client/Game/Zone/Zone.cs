using UnityEngine;

namespace Client.Game.Zone
{
    /// <summary>
    /// A circle of the safe zone, in map coordinates (x, z).
    /// </summary>
    struct Zone
    {
        public Vector2 center;
        public float radius;
    }
}
