/*
 * Shows the weekly tournament. Init fills the leaderboard table and its league icons from the same
 * participants, builds one reward line per place requirement, and starts a countdown to the
 * event's end. Update forwards to the timer, and the timer's OnTimeChanged handler rewrites the
 * time-left label.
 */
using System;
using System.Linq;
using Client.Lobby;
using Client.MainMenu.UI.Leaderboard;
using Client.MainMenu.UI.Rating;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.WeeklyEvent
{
    /// <summary>
    /// Недельный турнир: таблица участников, награды по местам и время до конца.
    /// </summary>
    internal class TournamentsView : MenuView
    {
        private readonly LeaderboardTable table;
        private readonly LeagueIcons leagueIcons;
        private readonly ITextMeshProUGUIAdapter rewardsLabel;
        private readonly ITextMeshProUGUIAdapter timeLeftLabel;
        private readonly Timer timer = new Timer();

        public event Action OnBackButtonClick;

        public TournamentsView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/TournamentsView")
        {
            table = new LeaderboardTable(Transform.Find("Table"));
            leagueIcons = new LeagueIcons(Transform.Find("Table/LeagueIcons"));
            rewardsLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("RewardsText");
            timeLeftLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("TimeLeftText");
            Transform.FindChildComponent<Button>("BackButton").onClick.AddListener(() => OnBackButtonClick?.Invoke());
            timer.OnTimeChanged += () =>
            {
                var left = timer.GetTimeLeft();
                // Only the days and hours of the remaining span go into the format, so minutes are
                // not shown.
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftDays", left.Days, left.Hours);
            };
        }

        public void Init(WeeklyEventInfo weekly, RatingSystemInfo rating)
        {
            table.Init(weekly.participants);
            leagueIcons.Init(weekly.participants, rating);
            // Rewards are sorted by placeRequirement in ascending order, one line each. A line
            // lists the currencies as "quantity name" and then the chest names, separated by
            // commas; for example, 100 of one currency plus one chest gives "100 <currency name>,
            // <chest name>" inside the place text.
            rewardsLabel.Text = string.Join("\n", weekly.rewardsInfo.OrderBy(r => r.placeRequirement).Select(r =>
                LocalizationManager.GetFormat("tournamentRewardPlace", r.placeRequirement,
                    string.Join(", ", r.reward.currencies.Select(c => $"{c.quantity} {LocalizationManager.GetLocalizedValue("currencyName" + c.name)}")
                        .Concat(r.chests.Select(c => LocalizationManager.GetLocalizedValue("chestName" + c.name)))))));
            // endTime is read as milliseconds since the Unix epoch.
            timer.Init(new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(weekly.endTime));
        }

        public void Update()
        {
            timer.Update();
        }
    }
}
