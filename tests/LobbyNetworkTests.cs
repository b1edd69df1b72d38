using System;
using System.Collections.Generic;
using System.Linq;
using Client.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using GameSparks.Server;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LobbyNetworkTests : LobbyTest
    {
        [Fact]
        public void GuestSignInReceivesTheProfile()
        {
            var account = SignIn();
            var profile = lobby.LocalProfile;
            Assert.True(lobby.IsAuthorized);
            Assert.Equal((account.displayName, (uint)account.gold, (uint)account.silver), (profile.displayName, profile.gold, profile.silver));
            Assert.Equal(CharacterType.SpecialForce, profile.curCharacterType);
            Assert.Equal(new[] { "skill_shot", "skill_defencemode", null }, profile.skillSet.skills.Select(s => s?.Code));
            Assert.Equal(1, SkillSystem.skills["skill_shot"].level);
            Assert.Equal(2, profile.skillsInventory.GetCardsCount(SkillSystem.skills["skill_shot"]));
            Assert.Equal("chest_wooden", profile.ChestSlotsInfo.Slots[0].chest.name);
            Assert.True(profile.ChestSlotsInfo.Slots[1].IsEmpty);
            Assert.True(profile.charactersInfo.GetCharacterInfo(CharacterType.SpecialForce).isBought);
            Assert.False(profile.charactersInfo.GetCharacterInfo(CharacterType.Scout).isBought);
            Assert.Equal(0, profile.ratingSystemInfo.GetUserRatingDetails().currentRankNum);
            Assert.Contains(profile.curWeeklyEventInfo.participants, p => p.isLocalPlayer);
        }

        [Fact]
        public void PasswordSignInOpensThatAccount()
        {
            var account = SignIn();
            lobby.Logout();
            Assert.False(Call<LoginResponse>(r => lobby.Login(account.userName, account.password, r)).HasError);
            Assert.Equal(account.id, lobby.LocalProfile.id);
            Assert.True(Call<LoginResponse>(r => lobby.Login(account.userName, "wrong", r)).HasError);
        }

        [Fact]
        public void VkSignInOpensTheAccountBoundToTheVkUser()
        {
            Assert.False(Call<LoginResponse>(r => lobby.LoginVk("vk-1001", r)).HasError);
            var vkAccount = Backend.Accounts.Single(a => a.vkId == "1001");
            Assert.Equal(vkAccount.id, lobby.LocalProfile.id);
            Assert.Contains(Client.Network.Profile.LinkedAccount.Vk, lobby.LocalProfile.linkedAccounts);
            Assert.True(Call<LoginResponse>(r => lobby.LoginVk("not-a-token", r)).HasError);
        }

        [Fact]
        public void VkLinkBindsTheUserOrOffersTheOtherAccount()
        {
            var guest = SignIn();
            var linked = Call<LinkAccountResponse>(r => lobby.LinkVkAccountRequest("vk-2002", LinkAccountMode.DontReplaceOther, r));
            Assert.Equal(LinkAccountResponse.Result.LinkedToCurrentAccount, linked.result);
            Assert.Equal("2002", guest.vkId);
            Assert.Contains(Client.Network.Profile.LinkedAccount.Vk, lobby.LocalProfile.linkedAccounts);
            Assert.Equal(LinkAccountResponse.Result.AlreadyLinkedToCurrentAccount,
                Call<LinkAccountResponse>(r => lobby.LinkVkAccountRequest("vk-2002", LinkAccountMode.DontReplaceOther, r)).result);

            Backend.Accounts.Add(new Account { id = "other", userName = "other", password = "secret", displayName = "Other", vkId = "3003" });
            var exists = Call<LinkAccountResponse>(r => lobby.LinkVkAccountRequest("vk-3003", LinkAccountMode.DontReplaceOther, r));
            Assert.Equal((LinkAccountResponse.Result.ErrorAccountExists, "Other"), (exists.result, exists.existsAccountName));
            var transfer = Call<LinkAccountResponse>(r => lobby.LinkVkAccountRequest("vk-3003", LinkAccountMode.UseOther, r));
            Assert.Equal((LinkAccountResponse.Result.ReturnedOtherAccount, "other", "secret"), (transfer.result, transfer.login, transfer.password));
        }

        [Fact]
        public void LogoutLeavesTheAccount()
        {
            SignIn();
            lobby.Logout();
            Assert.False(lobby.IsAuthorized);
            Assert.False(lobby.ProfileReceived);
            Assert.Null(lobby.LocalProfile.id);
        }

        [Fact]
        public void MatchmakingStartsCancelsAndFindsAMatch()
        {
            SignIn();
            lobby.StartMatchMaking("DeathMatch");
            Assert.Equal(MatchMakingStatus.InProgress, lobby.MatchMakingStatus);
            lobby.CancelMatchMaking("DeathMatch");
            Until(() => lobby.MatchMakingStatus == MatchMakingStatus.Idle);
            EngineLoop.Run(Backend.MatchmakingTime + 1);
            Assert.Equal(MatchMakingStatus.Idle, lobby.MatchMakingStatus);

            lobby.StartMatchMaking("DeathMatch");
            Until(() => lobby.MatchMakingStatus == MatchMakingStatus.MatchFound);
            Assert.Equal((MatchServer.Host, MatchServer.Port), (lobby.MatchInfo.host, lobby.MatchInfo.port));
            Assert.Contains(lobby.MatchPlayers, p => p.name == lobby.LocalProfile.displayName && p.characterType == CharacterType.SpecialForce);

            lobby.Connect(lobby.MatchInfo);
            Until(() => lobby.GameNetworkStatus == Client.Network.Game.GameNetworkStatus.Connected && lobby.LastReceivePongTime > 0);
        }

        [Fact]
        public void MatchmakingWithNoMatchTimesOut()
        {
            SignIn();
            Backend.FindsMatches = false;
            lobby.StartMatchMaking("DeathMatch");
            Until(() => lobby.MatchMakingStatus == MatchMakingStatus.MatchTimedOut);
        }

        [Fact]
        public void SkillUpgradeSpendsSilverAndCardsOrIsRefused()
        {
            var account = SignIn();
            var skill = SkillSystem.skills["skill_shot"];
            var cost = SkillSystem.skillUpgradeInfo[0];
            Assert.False(Call<SkillResponse>(r => lobby.UpgradeSkill(skill.Code, r)).HasError);
            Assert.Equal(2, skill.level);
            Assert.Equal((uint)(200 - cost.silverCost), lobby.LocalProfile.silver);
            Assert.Equal(0, lobby.LocalProfile.skillsInventory.GetCardsCount(skill));

            Assert.True(Call<SkillResponse>(r => lobby.UpgradeSkill(skill.Code, r)).HasError);
            Assert.Equal(2, skill.level);
        }

        [Fact]
        public void SkillSlotIsSetAndCleared()
        {
            SignIn();
            var version = lobby.LocalProfile.skillSet.version;
            Call<SkillResponse>(r => lobby.SetSkillSlot("skill_turret", 2, r));
            Assert.Equal("skill_turret", lobby.LocalProfile.skillSet.skills[2].Code);
            Assert.True(SkillSystem.skills["skill_turret"].isEquipped);
            Call<SkillResponse>(r => lobby.SetSkillSlot("skill_shot", -1, r));
            Assert.Null(lobby.LocalProfile.skillSet.skills[0]);
            Assert.True(lobby.LocalProfile.skillSet.version > version);
        }

        [Fact]
        public void CharacterIsOpenedForGoldThenSelected()
        {
            var account = SignIn();
            lobby.OpenCharacterRequest(CharacterType.BigGuy, true, () => { });
            Until(() => lobby.LocalProfile.charactersInfo.GetCharacterInfo(CharacterType.BigGuy).isBought);
            Assert.Equal((uint)(100 - 15 * 5), lobby.LocalProfile.gold);

            Assert.False(Call<SelectCharacterTypeResponse>(r => lobby.SelectCharacterTypeRequest(CharacterType.SpecialForce, r)).HasError);
            Assert.Equal(CharacterType.SpecialForce, lobby.LocalProfile.curCharacterType);
            Assert.True(Call<SelectCharacterTypeResponse>(r => lobby.SelectCharacterTypeRequest(CharacterType.Scout, r)).HasError);
        }

        [Fact]
        public void ChestOpensFreeWhenDueEarlyForGoldOrNotForLackOfGold()
        {
            var account = SignIn();
            account.gold = 0;
            var early = Call<OpenChestResponse>(r => lobby.OpenChestRequest(0, true, r));
            Assert.Equal(OpenChestResponse.Status.NotEnoughGold, early.status);
            Assert.Equal("chest_wooden", lobby.LocalProfile.ChestSlotsInfo.Slots[0].chest.name);

            account.gold = 100;
            var forGold = Call<OpenChestResponse>(r => lobby.OpenChestRequest(0, true, r));
            Assert.Equal(OpenChestResponse.Status.Success, forGold.status);
            Assert.True(lobby.LocalProfile.gold < 100);
            Assert.NotEmpty(forGold.reward.currencies);
            Assert.True(lobby.LocalProfile.ChestSlotsInfo.Slots[0].IsEmpty);

            Backend.TimeShift = TimeSpan.FromHours(1);
            account.chests[1] = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(@"{""name"":""chest_wooden"",""crackingTime"":900,""reward"":{""currencies"":[{""name"":""Silver"",""quantity"":30}]}}");
            account.chestEnds[1] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var silver = account.silver;
            Assert.Equal(OpenChestResponse.Status.Success, Call<OpenChestResponse>(r => lobby.OpenChestRequest(1, false, r)).status);
            Assert.Equal((uint)(silver + 30), lobby.LocalProfile.silver);
        }

        [Fact]
        public void WeeklyEventRewardIsTakenAndANewEventSignedUp()
        {
            var account = SignIn();
            account.weeklyScore = 10;
            Backend.TimeShift = TimeSpan.FromDays(7);
            lobby.UpdateWeeklyEventInfo();
            Until(() => lobby.LocalProfile.lastWeeklyEventInfo.id != 0);
            Assert.Equal(0, lobby.LocalProfile.curWeeklyEventInfo.id);
            Assert.True(lobby.LocalProfile.lastWeeklyEventInfo.reward);

            var gold = lobby.LocalProfile.gold;
            Assert.False(Call<GetWeeklyEventRewardResponse>(lobby.GetWeeklyEventRewardRequest).HasError);
            Assert.Equal(gold + 100, lobby.LocalProfile.gold);
            Assert.False(Call<WeeklyEventSignUpResponse>(lobby.WeeklyEventSignUpRequest).HasError);
            Assert.NotEqual(0, lobby.LocalProfile.curWeeklyEventInfo.id);
        }

        [Fact]
        public void VirtualGoodsAreListedAndBoughtForGold()
        {
            SignIn();
            var goods = Call<VirtualGood[]>(r => lobby.GetVirtualGoods("Silver", r));
            Assert.Equal(new[] { "silver_200", "silver_1100", "silver_2400" }, goods.Select(g => g.code).OrderBy(c => c.Length).ThenBy(c => c));
            var bought = Call<BuyVirtualGoodResponse>(r => lobby.BuyVirtualGood("silver_200", r));
            Assert.False(bought.HasError);
            Assert.Equal((90u, 400u), (lobby.LocalProfile.gold, lobby.LocalProfile.silver));
            Assert.True(Call<BuyVirtualGoodResponse>(r => lobby.BuyVirtualGood("silver_2400", r)).HasError);
        }

        [Fact]
        public void GooglePurchaseIsRefusedUnlessBillingPaid()
        {
            SignIn();
            Assert.True(Call<ReceiveGoogleProductResponse>(r => lobby.ReceiveGoogleProductRequest("forged", "{\"productId\":\"gold_100\"}", r)).HasError);
            Assert.Equal(100u, lobby.LocalProfile.gold);

            GooglePlay.Billing.PayNextPurchase();
            string signature = null, data = null;
            GooglePlay.Billing.Purchase("gold_100", (s, d) => (signature, data) = (s, d));
            Assert.False(Call<ReceiveGoogleProductResponse>(r => lobby.ReceiveGoogleProductRequest(signature, data, r)).HasError);
            Assert.Equal(200u, lobby.LocalProfile.gold);
            Assert.True(Call<ReceiveGoogleProductResponse>(r => lobby.ReceiveGoogleProductRequest(signature, data, r)).HasError);
        }

        [Fact]
        public void AnalyticsEventsReachTheAnalyticsService()
        {
            SignIn();
            lobby.SendAnalyticsEvent(new Client.Analytics.AnalyticsData("Custom").AddParam("value", 3));
            var sent = DevToDev.Analytics.Events.Last();
            Assert.Equal("Custom", sent.Key);
            Assert.Equal(3, sent.Value["value"]);
            Assert.Equal(1, sent.Value["sessionNum"]);
            Assert.Contains(DevToDev.Analytics.Events, e => e.Key == "ApplicationStart");
            Assert.Equal(1.0, DevToDev.Analytics.UserData["sessionNum"]);
        }

        [Fact]
        public void AnErrorAnswerSetsErrorButATimeoutDoesNot()
        {
            SignIn();
            Assert.True(Call<SelectCharacterTypeResponse>(r => lobby.SelectCharacterTypeRequest(CharacterType.Scout, r)).HasError);
            Backend.Reachable = false;
            Until(() => lobby.NetworkStatus == LobbyNetworkStatus.Disconnected);
            Assert.False(Call<SelectCharacterTypeResponse>(r => lobby.SelectCharacterTypeRequest(CharacterType.Scout, r)).HasError);
        }
    }
}
