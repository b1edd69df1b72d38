using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A player spawn point of a map zone (MapButton.ZoneId).
    /// </summary>
    internal class SpawnPoint : MonoBehaviour
    {
        public int zoneId;
    }
}
