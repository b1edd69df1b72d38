using System;

namespace Client.Lobby
{
    /// <summary>
    /// Лига ранга: границы очков и награды за место в матче.
    /// </summary>
    [Serializable]
    public struct LeagueInfo
    {
        [Serializable]
        public struct MatchReward
        {
            public int place;
            public int points;
        }

        public int minPoints;
        /// <summary>
        /// -1: без верхней границы.
        /// </summary>
        public int maxPoints;
        public bool canLose;
        public MatchReward[] matchRewards;
        public int notActivePlayerPenalty;
        public string rewardName;
    }
}
