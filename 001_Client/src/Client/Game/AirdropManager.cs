using System.Collections.Generic;

namespace Client.Game
{
    /// <summary>
    /// The airdrops opened in the match (an open arrives three times; nothing in the game drops airdrops yet).
    /// </summary>
    internal class AirdropManager
    {
        readonly HashSet<int> opened = new HashSet<int>();

        internal void OpenAirdrop(int id)
        {
            opened.Add(id);
        }
    }
}
