/*
 * One leaderboard row: player id, display name, rank, score, and whether it is the local player.
 */
using System;

namespace Client
{
    [Serializable]
    public struct LeaderboardParticipant
    {
        public string id;
        public string displayName;
        public int rank;
        public int score;
        public bool isLocalPlayer;
    }
}
