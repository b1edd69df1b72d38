/*
 * Checks what the weekly event window, the match result view and the rating window compute, each
 * built straight on a bare MainCanvas without booting the program. The rating JSON holds one rank
 * of three leagues: 0-99, 100-199, and 200 upward, whose maxPoints is -1. RatingInfo puts a score
 * and a delta into it, and Text reads a label through its text adapter at a path under a root.
 * MenuScreenTests then drives the booted program after a guest sign-in, through the search screen
 * and the skill cards.
 */
using System;
using Client;
using Client.Lobby;
using Client.MainMenu.UI;
using Client.MainMenu.UI.MatchResultView;
using Client.MainMenu.UI.Rating;
using Client.Network;
using Client.Network.Lobby;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules the menu's views compute, on a canvas of their own.
    /// </summary>
    public class MenuViewTests : EngineTest
    {
        const string Rating = @"{""ranksInfo"":[{""leagues"":[{""minPoints"":0,""maxPoints"":99},{""minPoints"":100,""maxPoints"":199,""canLose"":true},
            {""minPoints"":200,""maxPoints"":-1,""canLose"":true}]}],""score"":SCORE,""scoreDelta"":DELTA}";

        readonly Transform canvas = new GameObject("MainCanvas", typeof(RectTransform), typeof(Canvas)).transform;

        static RatingSystemInfo RatingInfo(int score, int delta)
        {
            return JsonUtility.FromJson<RatingSystemInfo>(Rating.Replace("SCORE", score.ToString()).Replace("DELTA", delta.ToString()));
        }

        static string Text(Transform root, string path)
        {
            return root.FindChildComponent<Client.UI.ITextMeshProUGUIAdapter>(path).Text;
        }

        [Fact]
        public void WeeklyPanelShowsTimeLeftAndWhetherARewardIsDue()
        {
            var window = new WeeklyEventInfoWindow(canvas);
            var profile = new Profile { id = "me" };
            var me = new[] { new LeaderboardParticipant { id = "me", rank = 4, isLocalPlayer = true } };
            // The end time is in Unix milliseconds, 125.5 minutes ahead: 125 minutes shows as 2 h
            // 5 min, and the extra half minute keeps it at 5 while the test runs.
            profile.curWeeklyEventInfo = new WeeklyEventInfo { id = 1, participants = me, rewardsInfo = new TournamentRewardInfo[0],
                endTime = (long)(DateTime.UtcNow.AddMinutes(125.5) - new DateTime(1970, 1, 1)).TotalMilliseconds };
            window.UpdateInfo(profile);
            Assert.Equal("2 h 5 min", Text(canvas, "WeeklyEventInfoWindow/CurrentEventInfo/TimeLeftText"));
            Assert.Equal("4", Text(canvas, "WeeklyEventInfoWindow/CurrentEventInfo/PlaceLabel"));

            // With no current event, the window turns to the last one and its reward screen.
            profile.curWeeklyEventInfo = default(WeeklyEventInfo);
            profile.lastWeeklyEventInfo = new WeeklyEventInfo { id = 1, participants = me, reward = true,
                rewardsInfo = new[] { new TournamentRewardInfo { placeRequirement = 3 } } };
            window.UpdateInfo(profile);
            // Place 4 misses placeRequirement 3, so no reward is due. Raising the requirement to
            // 10 puts place 4 within it, and the comment becomes Get reward.
            Assert.Equal("Sign up for a new tournament", Text(canvas, "WeeklyEventInfoWindow/GetRewardScreen/GetRewardButton/ResultComment"));
            profile.lastWeeklyEventInfo.rewardsInfo[0].placeRequirement = 10;
            window.UpdateInfo(profile);
            Assert.Equal("Get reward", Text(canvas, "WeeklyEventInfoWindow/GetRewardScreen/GetRewardButton/ResultComment"));
        }

        [Fact]
        public void MatchResultShowsSilverPerCategoryAndTheLeagueChange()
        {
            var view = new MatchResultView(canvas);
            int rank = -1, league = -1;
            view.OnLeagueReceived += (r, l) => (rank, league) = (r, l);
            var reward = new RewardInfo { currencies = new[]
            {
                new RewardInfo.VirtualGood { name = "Silver", quantity = 10, comment = "kills" },
                new RewardInfo.VirtualGood { name = "Silver", quantity = 25, comment = "top3" },
                new RewardInfo.VirtualGood { name = "Silver", quantity = 5, comment = "lifeTime" },
            } };
            // Each card shows the silver of its own category, 10 for kills and 25 for place. The
            // total adds all three, 10 + 25 + 5 = 40.
            view.Init(new MatchResultInfo { reward = reward, place = 3, killsCount = 2, lifeTime = 125, damage = 300 }, RatingInfo(110, 30), "Me");
            Assert.Equal("10", Text(canvas, "MatchRewardView/WindowBg/KillsCard/Mask/SilverAmountLabel"));
            Assert.Equal("25", Text(canvas, "MatchRewardView/WindowBg/PlaceCard/Mask/SilverAmountLabel"));
            Assert.Equal("40", Text(canvas, "MatchRewardView/WindowBg/Button/TotalSilverLabel"));
            view.Show();
            // The league is reported through OnLeagueReceived as the view animates, so the loop
            // steps up to 500 frames until it fires.
            for (int i = 0; i < 500 && league < 0; i++)
            {
                view.Update();
                EngineLoop.Step();
            }
            // Score 110 lies in 100-199, league index 1 of rank 0.
            Assert.Equal((0, 1), (rank, league));

            // A fresh view, with league reset to -1, so the loop below waits for this view's own
            // event.
            view = new MatchResultView(canvas);
            league = -1;
            view.OnLeagueReceived += (r, l) => (rank, league) = (r, l);
            view.Init(new MatchResultInfo { reward = new RewardInfo { currencies = new RewardInfo.VirtualGood[0] }, place = 40 }, RatingInfo(95, -10), "Me");
            view.Show();
            for (int i = 0; i < 500 && league < 0; i++)
            {
                view.Update();
                EngineLoop.Step();
            }
            // Score 95 lies in 0-99, league index 0.
            Assert.Equal((0, 0), (rank, league));
        }

        [Fact]
        public void RatingMapShowsTheNeighbourLeaguesAndTheProgressInTheLeague()
        {
            var window = new RatingWindow(canvas);
            // Score 150 sits halfway through 100-199, so the bar is half full and the cards show
            // the borders of the first two leagues.
            window.Init(RatingInfo(150, 0));
            var map = canvas.Find("RatingWindow/RatingMap");
            Assert.Equal("0 - 99", Text(map, "LeagueCard0/BordersText"));
            Assert.Equal("100 - 199", Text(map, "LeagueCard1/BordersText"));
            Assert.Equal("150", Text(map, "ScrollbarBgMid/FillZone/Handle/ProgressText"));
            Assert.Equal(0.5f, map.FindChildComponent<Scrollbar>("ScrollbarBgMid").size, 3);

            // Score 250 is in the open-ended last league: the bar is full, and LeagueCard2 stays
            // hidden.
            window.Init(RatingInfo(250, 0));
            Assert.Equal(1f, map.FindChildComponent<Scrollbar>("ScrollbarBgMid").size, 3);
            Assert.False(map.Find("LeagueCard2").gameObject.activeSelf);
        }
    }

    /// <summary>
    /// The menu screens of the booted program, driven after a guest sign-in.
    /// </summary>
    public class MenuScreenTests : MenuTest
    {
        const string Cards = "MainCanvas/SkillsWindow/SkillsList/ViewPort/Content/";

        [Fact]
        public void SearchingScreenCountsTimeAndPlayersUpToTheFullMatch()
        {
            SignIn();
            Click("MainCanvas/PlayButton");
            Until(() => Shows("MainCanvas/MatchSearching(Clone)/Timer/TimeCounter"));
            // The search timer counts down from 10 seconds, so 5 seconds later it shows 00:05.
            See("MainCanvas/MatchSearching(Clone)/Timer/TimeCounter: 00:10");
            EngineLoop.Run(5);
            See("MainCanvas/MatchSearching(Clone)/Timer/TimeCounter: 00:05");
            var found = PlayersFound();
            // The count of players found grows with time toward the 30 of a full match.
            Assert.InRange(found, 1, 29);
            EngineLoop.Run(4.5f);
            Assert.InRange(PlayersFound(), found + 1, 30);
        }

        static int PlayersFound()
        {
            var line = System.Linq.Enumerable.First(Player.Screen(), l => l.Contains("PlayersFoundCounter: "));
            // Takes the part of the counter's last word before the slash. For example,
            // "PlayersFoundCounter: 12/30" gives 12.
            return int.Parse(line.Substring(line.LastIndexOf(' ') + 1).Split('/')[0]);
        }

        [Fact]
        public void SkillCardShowsUpgradeByCardsAndSilverUntilTheMaxLevel()
        {
            var account = SignIn();
            Click("MainCanvas/Characters/Head/CustomizeButton");
            // The second card is Shot, and its upgrade costs 10. The third card has 0 of the 2
            // cards it needs, so it shows no upgrade button.
            See(Cards + "0(Clone)#2/Name: Shot");
            See(Cards + "0(Clone)#2/BottomImage/UpgradeButton/Cost: 10");
            See(Cards + "0(Clone)#3/BottomImage/Scrollbar/Points: 0/2");
            Assert.False(Shows("[button] " + Cards + "0(Clone)#3/BottomImage/UpgradeButton"));

            // Puts the skill one past the number of upgrade entries, with cards to spare, so after
            // the refresh no upgrade button remains.
            account.skills["skill_shot"] = Client.Network.Lobby.Skills.SkillSystem.skillUpgradeInfo.Count + 1;
            account.cards["skill_shot"] = 100;
            RefreshProfile();
            EngineLoop.Run(1);
            Assert.False(Shows("[button] " + Cards + "0(Clone)#2/BottomImage/UpgradeButton"));
            See(Cards + "0(Clone)#2/Level: Level 6");
        }
    }
}
