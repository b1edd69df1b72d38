/*
 * Statistics reply: name, rank and points per player, in a dictionary keyed by string.
 */
using System.Collections.Generic;

namespace Client.Network.Responses.Lobby
{
    public class PlayerStatsResponse : Response
    {
        public class PlayerStats
        {
            public string name;
            public int rank;
            public int points;
        }

        public Dictionary<string, PlayerStats> stats;
    }
}
