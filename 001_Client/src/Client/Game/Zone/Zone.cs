using UnityEngine;

namespace Client.Game.Zone
{
    /// <summary>
    /// A circle on the map (coordinates from the map's corner, x and z).
    /// </summary>
    internal struct Zone
    {
        public Vector2 center;
        public float radius;
    }
}
