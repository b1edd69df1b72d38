/*
 * Serializable holder for the rank leagues, as a LeagueInfo array.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public class RankInfo
    {
        public LeagueInfo[] leagues;
    }
}
