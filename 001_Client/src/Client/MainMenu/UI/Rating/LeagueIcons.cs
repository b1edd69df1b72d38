/*
 * Matches the child rows under the given transform to leaderboard participants by index. Row i is
 * shown only when participant i exists, and its league icon comes from the rank and league that
 * the participant's score maps to.
 */
using Client.Lobby;
using GameClient.UI.MainMenu;
using UnityEngine;

namespace Client.MainMenu.UI.Rating
{
    /// <summary>
    /// League icons beside the leaderboard's rows: one a row, the rest hidden.
    /// </summary>
    class LeagueIcons
    {
        readonly Transform transform;

        public LeagueIcons(Transform transform)
        {
            this.transform = transform;
        }

        public void Init(LeaderboardParticipant[] participants, RatingSystemInfo info)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var row = transform.GetChild(i);
                // Rows past the participant count are hidden, and all rows are hidden when
                // participants is null. For example, 10 rows and 3 participants show rows 0-2.
                var shown = participants != null && i < participants.Length;
                row.gameObject.SetActive(shown);
                if (!shown)
                    continue;
                var details = info.GetUserRatingDetails(participants[i].score);
                // Each shown row needs its own DownloadableIcon. No background is passed, so only
                // the league icon loads.
                new LeagueIcon(row.GetComponent<DownloadableIcon>()).LoadIcon(details.currentRankNum, details.currentLeagueNum);
            }
        }
    }
}
