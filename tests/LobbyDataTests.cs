/*
 * Checks lobby data classes on their own, with no network. It covers chest slot costs and timing,
 * the choice among several chest slots, league lookup in a rating parsed by JsonUtility, the rule
 * for upgrading a skill, and the per-profile "new" marker kept in PlayerPrefs. Each case builds
 * its inputs where it runs, but the skill tests change the level of entries in the shared
 * SkillSystem.skills.
 */
using System;
using System.Linq;
using Client.Lobby;
using Client.Network.Lobby.Skills;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LobbyDataTests : EngineTest
    {
        /// <summary>
        /// There are two ranks. Rank 0 has leagues 100-199 and 200-299. Rank 1 has a single league
        /// from 300, with maxPoints -1 as an open top. The stored score of 250 falls in rank 0,
        /// league 1.
        /// </summary>
        const string RatingJson = @"{""ranksInfo"":[
            {""leagues"":[{""minPoints"":100,""maxPoints"":199,""canLose"":false},{""minPoints"":200,""maxPoints"":299,""canLose"":true}]},
            {""leagues"":[{""minPoints"":300,""maxPoints"":-1,""canLose"":true,""matchRewards"":[{""place"":1,""points"":30}]}]}],
            ""score"":250,""rankParticipants"":[{""participants"":[{""id"":""p1"",""displayName"":""Ann"",""rank"":1,""score"":250}]}]}";

        /// <summary>
        /// Builds a wooden chest whose end time is secondsLeft from now. A negative value gives a
        /// chest that is already past due.
        /// </summary>
        static ChestSlotInfo Slot(float secondsLeft, float crackingTime)
        {
            return new ChestSlotInfo
            {
                chest = new ChestInfo { name = "Wooden", crackingTime = crackingTime },
                endTime = DateTime.UtcNow.AddSeconds(secondsLeft)
            };
        }

        [Fact]
        public void ChestSlotCrackingCostIsFreeUnderFiveMinutesAndCappedByCrackingTime()
        {
            // Four minutes left is under five minutes, so opening costs nothing.
            Assert.Equal(0, Slot(4 * 60, 3600).GetCrackingCost());
            // Thirty minutes left costs ceil(30 * 0.14) = ceil(4.2) = 5.
            Assert.Equal(Mathf.CeilToInt(30 * 0.14f), Slot(30 * 60, 3600).GetCrackingCost());
            // Five hours left is capped at the 3600 s cracking time, which is 60 minutes, so the
            // cost is ceil(60 * 0.14) = ceil(8.4) = 9.
            Assert.Equal(Mathf.CeilToInt(60 * 0.14f), Slot(5 * 3600, 3600).GetCrackingCost());
            // An end time in the past gives zero time left, not a negative value.
            Assert.Equal(0, Slot(-10, 3600).GetTimeLeft());
            Assert.True(new ChestSlotInfo().IsEmpty);
        }

        [Fact]
        public void ChestSlotsPickTheSoonestAndTheLatestChest()
        {
            var slots = new ChestSlotsInfo();
            slots.Slots[1] = Slot(600, 3600);
            slots.Slots[2] = Slot(60, 3600);
            slots.Slots[3] = Slot(900, 3600);
            // Slot 0 is left empty and is not picked. The soonest end (60 s, slot 2) is the active
            // chest, and the latest end (900 s, slot 3) is the last one involved.
            Assert.Equal(slots.Slots[2].endTime, slots.GetActive().endTime);
            Assert.Equal(slots.Slots[3].endTime, slots.GetLastOneInvolved().endTime);
        }

        [Fact]
        public void RatingFindsLeagueWithNeighboursAndOpenEndedTop()
        {
            var rating = JsonUtility.FromJson<RatingSystemInfo>(RatingJson);
            var details = rating.GetUserRatingDetails();
            // With no argument, the rating's own score of 250 is used. That gives rank 0 league 1,
            // the next league is rank 1 league 0, and the previous league is rank 0 league 0.
            Assert.Equal((0, 1, 1, 0, 0, 0), (details.currentRankNum, details.currentLeagueNum, details.nextRankNum, details.nextLeagueNum, details.prevRankNum, details.prevLeagueNum));
            Assert.True(rating.GetCurrentLeagueInfo().canLose);

            // 5000 is above every bound, so it lands in rank 1's open-ended league and IsMaxScore
            // is true.
            var top = rating.GetUserRatingDetails(5000);
            Assert.Equal((1, 0), (top.currentRankNum, top.currentLeagueNum));
            Assert.True(top.IsMaxScore);

            // 50 lies below the first league, so the current rank and league are -1/-1 and the
            // next one is rank 0 league 0. The league reported for this score ends at 99, one
            // below the lowest minPoints of 100.
            var below = rating.GetUserRatingDetails(50);
            Assert.Equal((-1, -1, 0, 0, -1), (below.currentRankNum, below.currentLeagueNum, below.nextRankNum, below.nextLeagueNum, below.prevRankNum));
            Assert.Equal(99, rating.GetCurrentLeagueInfo(below).maxPoints);
            Assert.Equal(100, rating.GetMinScore());

            Assert.Equal(30, rating.GetLeagueInfo(1, 0).matchRewards[0].points);
            // A rank or league index out of range gives a league whose minPoints is 0.
            Assert.Equal(0, rating.GetLeagueInfo(2, 0).minPoints);
            Assert.Equal(0, rating.GetLeagueInfo(0, 5).minPoints);
        }

        [Fact]
        public void SkillUpgradeNeedsCardsAndSilverBelowMaxLevel()
        {
            var skill = SkillSystem.skills.Values.First();
            var inventory = new SkillsInventory();
            var cost = SkillSystem.skillUpgradeInfo[0];
            inventory.SetVirtualGoods(new System.Collections.Generic.Dictionary<string, int> { { skill.Code, cost.cardsCost } });

            // At level 0 the skill cannot be upgraded even with ample silver, and lockedCards
            // comes back as 1.
            skill.level = 0;
            Assert.False(inventory.GetCanUpgrade(skill, 100000, out _, out int lockedCards));
            Assert.Equal(1, lockedCards);

            skill.level = 1;
            // At level 1 the price is skillUpgradeInfo[0]. Exactly its silver and its cards are
            // enough, but one silver fewer or one card fewer is not.
            Assert.True(inventory.GetCanUpgrade(skill, cost.silverCost, out int silver, out int cards));
            Assert.Equal((cost.silverCost, cost.cardsCost), (silver, cards));
            Assert.False(inventory.GetCanUpgrade(skill, cost.silverCost - 1, out _, out _));
            inventory.SetVirtualGoods(new System.Collections.Generic.Dictionary<string, int> { { skill.Code, cost.cardsCost - 1 } });
            Assert.False(inventory.GetCanUpgrade(skill, 100000, out _, out _));

            // A level past the end of skillUpgradeInfo cannot be upgraded, and both reported costs
            // are 0.
            skill.level = SkillSystem.skillUpgradeInfo.Count + 1;
            Assert.False(inventory.GetCanUpgrade(skill, 100000, out silver, out cards));
            Assert.Equal((0, 0), (silver, cards));
            // A null skill gives a card count of -1.
            Assert.Equal(-1, inventory.GetCardsCount(null));
        }

        [Fact]
        public void SkillNewMarkerIsKeptInPlayerPrefsPerProfile()
        {
            var skill = SkillSystem.skills.Values.Last();
            // The marker is stored under the owner profile id, so the same skill reads differently
            // for p1 and p2.
            skill.SetOwnerProfileId("p1");
            skill.SavePossessionInfo(3);
            PlayerPrefs.FilePath = PlayerPrefs.FilePath; // drops the values in memory: they are read back from the file

            // After the first save for p1 the marker is new, with a last count of 0 and a current
            // count of 3.
            var marker = skill.GetPossessionInfo();
            Assert.True(marker.IsNew);
            Assert.Equal((0f, 3f), (marker.LastCount, marker.CurrentCount));

            skill.SetOwnerProfileId("p2");
            Assert.False(skill.GetPossessionInfo().IsNew);

            skill.SetOwnerProfileId("p1");
            // After a second save for p1 the marker is no longer new, and its LastCount is the 5
            // just saved.
            skill.SavePossessionInfo(5);
            marker = skill.GetPossessionInfo();
            Assert.False(marker.IsNew);
            Assert.Equal(5f, marker.LastCount);
        }

    }
}
