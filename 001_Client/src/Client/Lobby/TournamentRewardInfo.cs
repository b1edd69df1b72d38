using System;

namespace Client.Lobby
{
    /// <summary>
    /// Награда недельного турнира для мест не ниже placeRequirement.
    /// </summary>
    [Serializable]
    public struct TournamentRewardInfo
    {
        public int placeRequirement;
        public RewardInfo reward;
        public ChestInfo[] chests;
    }
}
