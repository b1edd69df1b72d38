/*
 * Shows a per-rank leaderboard with Bronze, Silver and Gold tabs. Init stores the rating data and
 * the local player's rank. SetRank then feeds that rank's participant list to the table and league
 * icons, marks the matching tab, raises onRankLeaderboardEnabled and passes the local player's row
 * to every selector. Enabling the view jumps to the stored rank and reads the stored data, so Init
 * has to run before the view is first enabled.
 */
using System;
using Client.Lobby;
using Client.MainMenu.UI.Leaderboard;
using UnityEngine;

namespace Client.MainMenu.UI.Rating
{
    class RatingLeaderboards
    {
        private Transform transform;
        private LeaderboardTable table;
        private ILeaderboardSelectView[] leaderboardSelectors;

        private SelectionButton goldButton, silverButton, bronzeButton;
        private LeagueIcons leagueIcons;

        private GameObject tableBgObj, tableEmptyLabelObj;
        private RatingSystemInfo info;
        private Rank playersRank;
        public Action<Rank> onRankLeaderboardEnabled;

        public RatingLeaderboards(Transform transform)
        {
            this.transform = transform;
            var goldTransform = transform.Find("ButtonGold");
            var silverTransform = transform.Find("ButtonSilver");
            var bronzeTransform = transform.Find("ButtonBronze");
            var tableTransform = transform.Find("Standing");

            tableBgObj = tableTransform.Find("Bg").gameObject;
            tableEmptyLabelObj = tableTransform.Find("LeaderboardEmptyText").gameObject;
            table = new LeaderboardTable(tableTransform);
            goldButton = new SelectionButton(goldTransform);
            silverButton = new SelectionButton(silverTransform);
            bronzeButton = new SelectionButton(bronzeTransform);

            bronzeButton.button.onClick.AddListener(() => SetRank(Rank.Bronze));
            silverButton.button.onClick.AddListener(() => SetRank(Rank.Silver));
            goldButton.button.onClick.AddListener(() => SetRank(Rank.Gold));

            var leagueIconsTransform = transform.Find("Standing/LeagueIcons");
            leagueIcons = new LeagueIcons(leagueIconsTransform);

            // Every selector in this array receives the local player's row index in SetRank; the
            // only one created here is bound to SelectMarkup.
            leaderboardSelectors = new ILeaderboardSelectView[1];
            leaderboardSelectors[0] = new LeaderboardNameBgSelect(tableTransform.Find("SelectMarkup"));
        }

        public void Init(RatingSystemInfo ratingSystemInfo, Rank localPlayersRank)
        {
            info = ratingSystemInfo;
            playersRank = localPlayersRank;
        }

        public void SetRank(Rank rank)
        {
            // A negative rank falls back to Bronze before it is used as an index into
            // rankParticipants.
            if (rank < 0)
                rank = Rank.Bronze;
            var rankParicipantsList = info.rankParticipants;
            // When the data has no entry for the rank, the error is logged and nothing changes, so
            // the previous tab and table stay on screen. For example, with two entries, a rank
            // whose int value is 2 is rejected.
            if (rankParicipantsList.Length <= (int)rank)
            {
                Debug.LogError($"Rank info does not found, rank: {rank}");
                return;
            }

            bronzeButton.Enabled = rank == Rank.Bronze;
            silverButton.Enabled = rank == Rank.Silver;
            goldButton.Enabled = rank == Rank.Gold;

            var participants = rankParicipantsList[(int)rank].participants;
            // A null list and an empty one both show the empty-text label instead of the table
            // background. The table and icons still receive the list as is.
            bool emptyParticipants = participants == null || participants.Length == 0;
            tableBgObj.SetActive(!emptyParticipants);
            tableEmptyLabelObj.SetActive(emptyParticipants);
            table.Init(participants);
            leagueIcons.Init(participants, info);
            onRankLeaderboardEnabled?.Invoke(rank);
            // The local index is read only after table.Init, since it comes from the rows just
            // built.
            int localPlayerIdx = table.GetLocalPlayerIndex();
            foreach (var selector in leaderboardSelectors)
            {
                selector.Select(localPlayerIdx);
            }
        }

        public bool Enabled
        {
            get => transform.gameObject.activeSelf;
            set
            {
                transform.gameObject.SetActive(value);
                if (value)
                    SetRank(playersRank);
            }
        }
    }
}
