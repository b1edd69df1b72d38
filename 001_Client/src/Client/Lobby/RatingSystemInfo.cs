/*
 * Holds the rank table, the player's score and the last reward. It maps a score to the matching
 * rank and league plus the neighbouring leagues on each side. Each rank has a list of leagues with
 * minimum and maximum points, and a maximum of -1 means no upper bound. Leagues are searched in
 * table order and the first one containing the score wins. A score that fits no league is treated
 * as unranked, with rank and league -1.
 */
using System;

namespace Client.Lobby
{
    [System.Serializable]
    public class RatingSystemInfo
    {
        public struct UserRatingDetails
        {
            public int currentRankNum;
            public int nextRankNum;
            public int currentLeagueNum;
            public int nextLeagueNum;
            public int prevRankNum;
            public int prevLeagueNum;

            /// <summary>
            /// True only at the last league of the last rank, where GetNextLeague gives back the
            /// current position.
            /// </summary>
            public bool IsMaxScore
            {
                get
                {
                    return currentRankNum == nextRankNum && currentLeagueNum == nextLeagueNum;
                }
            }
        }

        public RankInfo[] ranksInfo;
        public float score;
        public RankParticipants[] rankParticipants;
        public float scoreDelta;
        public RewardInfo reward;
        public int playersMaxRankNum;
        public int playersMaxLeagueNum;

        public UserRatingDetails GetUserRatingDetails()
        {
            // The cast drops any fractional part of the score.
            return GetUserRatingDetails((int)score);
        }

        public UserRatingDetails GetUserRatingDetails(int score)
        {
            UserRatingDetails result = new UserRatingDetails();
            // Example: rank 0 has leagues 0–99 and 100–199, and rank 1 has a league from 200 with
            // max -1. A score of 150 gives current 0/1, next 1/0 and previous 0/0.
            for (int rankNum = 0; rankNum < ranksInfo.Length; rankNum++)
            {
                var rank = ranksInfo[rankNum];

                for (int leagueNum = 0; leagueNum < rank.leagues.Length; leagueNum++)
                {
                    var league = rank.leagues[leagueNum];

                    if (score >= league.minPoints)
                    {
                        if (score <= league.maxPoints || league.maxPoints == -1)
                        {
                            result.currentRankNum = rankNum;
                            result.currentLeagueNum = leagueNum;
                            GetNextLeague(rankNum, leagueNum, out result.nextRankNum, out result.nextLeagueNum);
                            GetPrevLeague(rankNum, leagueNum, out result.prevRankNum, out result.prevLeagueNum);

                            return result;
                        }
                    }
                }
            }

            // No league matched, for example a score below the first league's minimum. The next
            // league is then 0/0 and the previous one is -1/-1.
            result.currentRankNum = -1;
            result.currentLeagueNum = -1;
            GetNextLeague(-1, -1, out result.nextRankNum, out result.nextLeagueNum);
            GetPrevLeague(-1, -1, out result.prevRankNum, out result.prevLeagueNum);
            return result;
        }

        public LeagueInfo GetCurrentLeagueInfo()
        {
            var details = GetUserRatingDetails();
            return GetCurrentLeagueInfo(details);
        }

        public LeagueInfo GetCurrentLeagueInfo(UserRatingDetails details)
        {
            if (details.currentRankNum == -1 || details.currentLeagueNum == -1)
            {
                // Unranked players get a made-up league from 0 up to one below the first real
                // league's minimum, which cannot be lost.
                int minScore = GetMinScore();
                return new LeagueInfo()
                {
                    minPoints = 0,
                    maxPoints = minScore - 1,
                    canLose = false
                };
            }

            return ranksInfo[details.currentRankNum].leagues[details.currentLeagueNum];
        }

        public LeagueInfo GetLeagueInfo(int rankNum, int leagueNum)
        {
            // Out-of-range input logs a warning and returns default(LeagueInfo) rather than
            // throwing.
            if (rankNum < 0 || leagueNum < 0)
            {
                UnityEngine.Debug.LogWarning("Invalid input: rankNum and league num must be greater or equals 0");
                return default;
            }

            if (rankNum > ranksInfo.Length - 1)
            {
                UnityEngine.Debug.LogWarning("Input rank greater than max rank. Input: " + rankNum + ", max: " + (ranksInfo.Length - 1));
                return default;
            }

            var rank = ranksInfo[rankNum];

            if (leagueNum > rank.leagues.Length - 1)
            {
                UnityEngine.Debug.LogWarning("Input league is greater than max league.");
                return default;
            }

            return rank.leagues[leagueNum];
        }

        /// <summary>
        /// Moves to the next league in the same rank, or else to the first league of the next rank.
        /// At the very top it stays on the last league of the last rank.
        /// </summary>
        void GetNextLeague(int curRankNum, int curLeagueNum, out int nextRankNum, out int nextLeagueNum)
        {
            nextRankNum = curRankNum;
            nextLeagueNum = curLeagueNum;

            if (curRankNum == -1)
            {
                nextRankNum = 0;
                nextLeagueNum = 0;
                return;
            }

            if (ranksInfo[curRankNum].leagues.Length > curLeagueNum + 1)
            {
                nextLeagueNum = curLeagueNum + 1;
                return;
            }

            if (ranksInfo.Length > curRankNum + 1)
            {
                nextRankNum = curRankNum + 1;
                nextLeagueNum = 0;
                return;
            }

            nextRankNum = ranksInfo.Length - 1;
            nextLeagueNum = ranksInfo[nextRankNum].leagues.Length - 1;
        }

        void GetPrevLeague(int curRankNum, int curLeagueNum, out int prevRankNum, out int prevLeagueNum)
        {
            prevRankNum = prevLeagueNum = -1;

            // There is nothing before the unranked state or the first league of the first rank, so
            // both come back as -1.
            if (curRankNum < 0 || (curRankNum == 0 && curLeagueNum <= 0))
            {
                return;
            }

            prevRankNum = curRankNum;
            if (curLeagueNum > 0)
            {
                prevLeagueNum = curLeagueNum - 1;
                return;
            }

            prevRankNum = curRankNum - 1;
            // From a rank's first league, the previous one is the last league of the rank below.
            var rank = ranksInfo[prevRankNum];
            prevLeagueNum = rank.leagues.Length - 1;
        }

        public RatingSystemInfo Clone()
        {
            // ranksInfo is shared with the original, not copied. rankParticipants gets a new array
            // holding the same elements, and reward is copied through RewardInfo.Clone.
            var clone = new RatingSystemInfo() 
            {
                ranksInfo = ranksInfo,
                score = score,
                scoreDelta = scoreDelta,
                playersMaxRankNum = playersMaxRankNum,
                playersMaxLeagueNum = playersMaxLeagueNum
            };

            if (rankParticipants != null)
            {
                clone.rankParticipants = (RankParticipants[])rankParticipants.Clone();
            }

            if (reward != null)
            {
                clone.reward = reward.Clone();
            }

            return clone;
        }

        /// <summary>
        /// Returns 0 when the table has no ranks or the first rank has no leagues.
        /// </summary>
        public int GetMinScore()
        {
            if (ranksInfo.Length == 0 || ranksInfo[0].leagues.Length == 0)
            {
                return 0;
            }

            return ranksInfo[0].leagues[0].minPoints;
        }
    }
}
