using System;
using Client.Lobby;

namespace Client.Network.Lobby
{
    /// <summary>
    /// Each weight goes with the leaderboard name at the same index, and each global score with the
    /// participant at the same index, so every pair needs the same length. reward only flags
    /// unclaimed rewards; rewardsInfo lists them.
    /// </summary>
    [Serializable]
    public struct WeeklyEventInfo
    {
        /// <summary>
        /// Айди еженедельного ивента.
        /// </summary>
        public long id;

        /// <summary>
        /// Топ лидерборд за все время, методом расчета глобального рейтинга
        /// </summary>
        public string[] leaderboardNames;

        /// <summary>
        /// Веса лидербордов с типом лидерборда за все время, методом расчета глобального рейтинга
        /// </summary>
        public float[] leaderboardWeights;

        /// <summary>
        /// Топ лидерборд по неделям
        /// </summary>
        public LeaderboardParticipant[] participants;

        /// <summary>
        /// Глобальные очки участников лидерборда по неделям
        /// </summary>
        public int[] participantsGlobalScore;

        /// <summary>
        /// Время окончания ивента
        /// </summary>
        public long endTime;

        /// <summary>
        /// Есть ли не забранные награды
        /// </summary>
        public bool reward;

        /// <summary>
        /// Награды за ивент
        /// </summary>
        public TournamentRewardInfo[] rewardsInfo;

        /// <summary>
        /// Участники недельного ивента
        /// </summary>
        public int totalPlayers;
    }
}
