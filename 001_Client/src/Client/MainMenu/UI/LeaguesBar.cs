/*
 * Shows progress within the current league as a scrollbar value and loads icons for the current
 * and next league. Init derives the user's rating details once and keeps them in
 * CurrentUserRatingDetails. It then fills the bar from the score and the current league's bounds,
 * and fills both icons from the same details.
 */
using Client.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// The score bar within a league ("Scrollbar", from minPoints to maxPoints) and the icons of the current and next league.
    /// </summary>
    class LeaguesBar
    {
        readonly Scrollbar scrollbar;
        readonly LeagueIcon currentIcon;
        readonly LeagueIcon nextIcon;

        public RatingSystemInfo.UserRatingDetails CurrentUserRatingDetails { get; private set; }

        public LeaguesBar(Transform transform, LeagueIcon currentIcon = null, LeagueIcon nextIcon = null)
        {
            scrollbar = transform.FindChildComponent<Scrollbar>("Scrollbar");
            this.currentIcon = currentIcon;
            this.nextIcon = nextIcon;
        }

        public void Init(RatingSystemInfo info)
        {
            CurrentUserRatingDetails = info.GetUserRatingDetails();
            SetValue(info.score, info.GetCurrentLeagueInfo(CurrentUserRatingDetails));
            // Both icons are optional. A null one is skipped, so the bar works alone.
            currentIcon?.LoadIcon(CurrentUserRatingDetails.currentRankNum, CurrentUserRatingDetails.currentLeagueNum);
            nextIcon?.LoadIcon(CurrentUserRatingDetails.nextRankNum, CurrentUserRatingDetails.nextLeagueNum);
        }

        public void SetValue(float score, LeagueInfo league)
        {
            // A negative maxPoints fills the bar. Otherwise the score maps linearly and is clamped
            // to 0..1: with min 100 and max 200, a score of 150 gives 0.5, 250 gives 1, and 50
            // gives 0.
            scrollbar.value = league.maxPoints < 0 ? 1 : Mathf.InverseLerp(league.minPoints, league.maxPoints, score);
        }

        public float GetValue()
        {
            return scrollbar.value;
        }
    }
}
