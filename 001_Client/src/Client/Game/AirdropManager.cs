using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    internal class AirdropManager
    {
        /// <summary>
        /// The airdrops not opened yet (the HUD marks them).
        /// </summary>
        internal readonly List<Transform> airdrops = new List<Transform>();
    }
}
