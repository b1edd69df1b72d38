using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The airdrops of the match: those not opened yet (the HUD marks them) and the ids opened (an open arrives three times).
    /// </summary>
    internal class AirdropManager
    {
        internal readonly List<Transform> airdrops = new List<Transform>();
        readonly HashSet<int> opened = new HashSet<int>();

        internal void OpenAirdrop(int id)
        {
            opened.Add(id);
        }
    }
}
