/*
 * Exercises GameSparksInitializer against Backend through LobbyTest's Call and Until helpers. It
 * covers password and VK sign-in, a matchmaking timeout, opening chests early or when due,
 * forwarding analytics, and how an error answer differs from a lost connection. Tests change
 * Backend settings and Account records directly, then read the lobby's LocalProfile to see the
 * result.
 */
using System;
using System.Linq;
using Client.Game;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using GameSparks.Server;
using Xunit;

namespace Tests
{
    public class LobbyNetworkTests : LobbyTest
    {
        [Fact]
        public void PasswordSignInOpensThatAccount()
        {
            var account = SignIn();
            lobby.Logout();
            // After logout, the stored user name and password open the same account id again. A
            // wrong password returns an error.
            Assert.False(Call<LoginResponse>(r => lobby.Login(account.userName, account.password, r)).HasError);
            Assert.Equal(account.id, lobby.LocalProfile.id);
            Assert.True(Call<LoginResponse>(r => lobby.Login(account.userName, "wrong", r)).HasError);
        }

        [Fact]
        public void VkSignInOpensTheAccountBoundToTheVkUser()
        {
            // The token has the form that VkApi.Login builds: "vk-" followed by the VK user id.
            // Backend opens the account whose vkId is 1001 and lists Vk among its linked accounts.
            Assert.False(Call<LoginResponse>(r => lobby.LoginVk("vk-1001", r)).HasError);
            var vkAccount = Backend.Accounts.Single(a => a.vkId == "1001");
            Assert.Equal(vkAccount.id, lobby.LocalProfile.id);
            Assert.Contains(Client.Network.Profile.LinkedAccount.Vk, lobby.LocalProfile.linkedAccounts);
            Assert.True(Call<LoginResponse>(r => lobby.LoginVk("not-a-token", r)).HasError);
        }

        [Fact]
        public void MatchmakingWithNoMatchTimesOut()
        {
            SignIn();
            // With FindsMatches off, no game is found, so the status is awaited until it reaches
            // MatchTimedOut.
            Backend.FindsMatches = false;
            lobby.StartMatchMaking("DeathMatch");
            Until(() => lobby.MatchMakingStatus == MatchMakingStatus.MatchTimedOut);
        }

        [Fact]
        public void ChestOpensFreeWhenDueEarlyForGoldOrNotForLackOfGold()
        {
            var account = SignIn();
            // With no gold, opening slot 0 early fails with NotEnoughGold, and the wooden chest
            // stays in its slot.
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

            // Backend's clock runs an hour ahead and slot 1's end time is now, so the chest is
            // due. Opening it without paying succeeds and adds exactly its 30 silver.
            Backend.TimeShift = TimeSpan.FromHours(1);
            account.chests[1] = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(@"{""name"":""chest_wooden"",""crackingTime"":900,""reward"":{""currencies"":[{""name"":""Silver"",""quantity"":30}]}}");
            account.chestEnds[1] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var silver = account.silver;
            Assert.Equal(OpenChestResponse.Status.Success, Call<OpenChestResponse>(r => lobby.OpenChestRequest(1, false, r)).status);
            Assert.Equal((uint)(silver + 30), lobby.LocalProfile.silver);
        }

        [Fact]
        public void AnalyticsEventsReachTheAnalyticsService()
        {
            SignIn();
            lobby.SendAnalyticsEvent(new Client.Analytics.AnalyticsData("Custom").AddParam("value", 3));
            // The last event sent is the custom one: its own value 3 plus a sessionNum of 1. An
            // ApplicationStart event was sent earlier, and the user data also records sessionNum
            // 1.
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
            // Backend answers this request with an error, so HasError is set.
            Assert.True(Call<SelectCharacterTypeResponse>(r => lobby.SelectCharacterTypeRequest(CharacterType.Scout, r)).HasError);
            Backend.Reachable = false;
            Until(() => lobby.NetworkStatus == LobbyNetworkStatus.Disconnected);
            // Once the lobby reports Disconnected, the same request still gets its callback, but
            // HasError is false. So a timeout cannot be told apart from a reply by HasError.
            Assert.False(Call<SelectCharacterTypeResponse>(r => lobby.SelectCharacterTypeRequest(CharacterType.Scout, r)).HasError);
        }
    }
}
