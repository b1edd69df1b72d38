/*
 * Extends the shared leagues bar with the handle's current-league icon and score label, and fills
 * all three from the same rating info.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.Rating
{
    class LeaguesBar
    {
        /// <summary>
        /// Shared bar implementation; it gets the same transform, and Init passes it the same
        /// rating info.
        /// </summary>
        Client.MainMenu.UI.LeaguesBar bar;
        ITextMeshProUGUIAdapter curPointsLabel;
        LeagueIcon curLeagueIcon;
        public LeaguesBar(Transform transform)
        {
            bar = new Client.MainMenu.UI.LeaguesBar(transform);
            // Both icon images are children of the scrollbar handle, so they move with it.
            var imgFill = transform.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>
                ("Scrollbar/Handle/CurLeagueImgFill/Image");
            var bgImgFill = transform.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>
                ("Scrollbar/Handle/CurLeagueBgImgFill/Image");
            curLeagueIcon = new LeagueIcon(imgFill, bgImgFill);
            curPointsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter> 
                ("Scrollbar/Handle/CurScoreLabel");
        }

        public void Init(Lobby.RatingSystemInfo info)
        {
            bar.Init(info);
            var details = info.GetUserRatingDetails();
            info.GetCurrentLeagueInfo(details);
            // The icon is picked by the user's current rank and league numbers from the rating
            // details, and the label shows the raw score.
            curLeagueIcon.LoadIcon(details.currentRankNum, details.currentLeagueNum, true);
            bar.Init(info);
            curPointsLabel.Text = info.score.ToString();
        }
    }
}
