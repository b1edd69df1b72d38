/*
 * Hosts the rating window with two tabs, the rating map and the per-rank leaderboards, plus a back
 * button and a not-enough-data panel. Init passes the rating data to both tabs and uses the user's
 * current rank number, cast to Rank, as the leaderboard's starting tab. It also keeps the data for
 * the score check in SetScreen. Every Show returns to the map tab, and Update forwards frames to
 * the map only while the window is visible.
 */
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    class RatingWindow : MenuView
    {
        private enum Screen
        {
            RatingMap,
            RatingTable
        }

        public event System.Action OnBackButton;

        public event System.Action OnRatingMapEnabled;

        public event System.Action<Rank> OnPositionsScreenEnabled;

        private RatingMap ratingMap;
        private RatingLeaderboards ratingLeaderboards;
        private GameObject notAnoughDataObj;

        private SelectionButton ratingMapButton, ratingLeaderboardsButton;
        private RatingSystemInfo info;

        public RatingWindow(Transform parent) 
            : base(parent, "Prefabs/UI/MainMenu/RatingWindow")
        {
            var mapTransform = Transform.Find("RatingMap");
            var tableTransform = Transform.Find("Rating");
            var ratingMapButtonTransform = Transform.Find("Buttons/RatingMap");
            var ratingTableButtonTransform = Transform.Find("Buttons/Rating");

            ratingMap = new RatingMap(mapTransform);
            ratingLeaderboards = new RatingLeaderboards(tableTransform);
            ratingMapButton = new SelectionButton(ratingMapButtonTransform);
            ratingLeaderboardsButton = new SelectionButton(ratingTableButtonTransform);

            ratingMapButton.button.onClick.AddListener(()=>SetScreen(Screen.RatingMap));
            ratingLeaderboardsButton.button.onClick.AddListener(() => SetScreen(Screen.RatingTable));

            var backButton = Transform.FindChildComponent<Button>("BackButton");
            backButton.onClick.AddListener(()=> OnBackButton?.Invoke());

            notAnoughDataObj = Transform.Find("NotEnoughData").gameObject;

            ratingLeaderboards.onRankLeaderboardEnabled = (rank) => OnPositionsScreenEnabled?.Invoke(rank);
        }

        public void Init(RatingSystemInfo info)
        {
            // A null info is logged and ignored, which keeps any data from an earlier Init.
            if (info == null)
            {
                Debug.LogError("Rating system info isn't received");
                return;
            }
            ratingMap.Init(info);
            var details = info.GetUserRatingDetails();
            ratingLeaderboards.Init(info, (Rank)details.currentRankNum);
            this.info = info;
        }

        public override void Show()
        {
            SetScreen(Screen.RatingMap);
            base.Show();
        }

        public void Update()
        {
            if (!IsVisible)
                return;
            ratingMap.Update();
        }

        private void SetScreen(Screen screen)
        {
            // The panel appears only on the map tab, when no data is stored or the score is below
            // the minimum; the leaderboard tab never shows it.
            notAnoughDataObj.SetActive(screen == Screen.RatingMap && (info == null || info.score < info.GetMinScore()));

            ratingMapButton.Enabled = screen == Screen.RatingMap;
            ratingLeaderboardsButton.Enabled = screen == Screen.RatingTable;

            // activeSelf already reflects the SetActive call just made, so the map stays hidden
            // while the panel is up. On the table tab the panel is always off, so the leaderboards
            // are enabled, which loads the stored player rank.
            ratingMap.Enabled = !notAnoughDataObj.activeSelf && screen == Screen.RatingMap;
            ratingLeaderboards.Enabled = !notAnoughDataObj.activeSelf && screen == Screen.RatingTable;

            if (screen == Screen.RatingMap)
            { 
                // This is raised on every switch to the map tab, even when the not-enough-data
                // panel is shown in its place.
                OnRatingMapEnabled?.Invoke();
            }
        }
    }
}
