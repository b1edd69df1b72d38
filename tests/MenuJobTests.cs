/*
 * Drives the menu as a player would, with Click, Key, Player.Drag and screen reads, against
 * Backend and its Account records. It covers sign-in and the head bar, losing and regaining the
 * lobby, the state server's update prompt and its retries, VK linking, characters, skills, chests,
 * the shop, the weekly tournament, rating, news and the Escape key. Some tests edit an Account and
 * call RefreshProfile so the menu shows the change. Tests that switch global settings, such as the
 * state server flag or the web request address, restore them in finally blocks.
 */
using System;
using System.Linq;
using Client.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using GameSparks.Server;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuJobTests : MenuTest
    {
        /// <summary>
        /// Paths under the skills window. Cards is its scrolling list of skill cards.
        /// </summary>
        const string Skills = "MainCanvas/SkillsWindow/";
        const string Cards = Skills + "SkillsList/ViewPort/Content/";

        [Fact]
        public void StartSignsInAndShowsTheMenu()
        {
            // Before sign-in the play button is listed as off. Afterwards the head bar shows 100
            // gold and 200 silver, and the button is on.
            See("[button, off] MainCanvas/PlayButton");
            SignIn();
            See("MainCanvas/Head/Content/GoldText: 100");
            See("MainCanvas/Head/Content/SilverText: 200");
            See("MainCanvas/Characters/BigGuy/ProgressText: 5/20");
            See("MainCanvas/Characters/Head/NameText: Special Force");
            See("MainCanvas/ChestSlots/Slot0/NameText: Wooden chest");
            See("MainCanvas/WeeklyEventInfoWindow/CurrentEventInfo/PlaceLabel: 1");
            See("[button] MainCanvas/PlayButton");
            Assert.Null(Player.Find(Guest));
        }

        [Fact]
        public void UnreachableLobbyShowsTheConnectingWindowThenReconnect()
        {
            SignIn();
            // While the lobby is unreachable, the connecting window counts seconds. The test
            // accepts the window either under MainCanvas or at the root.
            Backend.Reachable = false;
            EngineLoop.Run(6);
            Assert.True(Shows("MainCanvas/LobbyConnectionCanvas(Clone)/Window/Border/Text: Connecting to the server... 5 s")
                || Shows("LobbyConnectionCanvas(Clone)/Window/Border/Text: Connecting to the server... 5 s"));
            EngineLoop.Run(30);
            // After 30 more seconds a line ends with "The server is not reachable". Making Backend
            // reachable again removes every line of the window.
            Assert.True(Player.Screen().Any(l => l.EndsWith("The server is not reachable")));
            Backend.Reachable = true;
            Until(() => !Player.Screen().Any(l => l.Contains("LobbyConnectionCanvas")));
        }

        [Fact]
        public void StateServerAsksForAnUpdateBeforeAMatch()
        {
            // The state server on port 10000 first reports this build's version, so sign-in goes
            // through. Setting its version to 2.0 makes Play ask for an update, and the button
            // opens the store page for Application.identifier.
            StateServer.Start(10000);
            StateServer.Version = Application.version;
            GameSparksSettings.ConnectToStateServer = true;
            try
            {
                Boot();
                SignIn();
                StateServer.Version = "2.0";
                Click("MainCanvas/PlayButton");
                Until(() => Shows("LobbyConnectionCanvas(Clone)/Window/Border/Text2: A new version"));
                Click("LobbyConnectionCanvas(Clone)/Window/Border/ReconnectButton");
                Assert.Contains("market://details?id=" + Application.identifier, Application.OpenedUrls);
            }
            finally
            {
                // These settings are static, so they are put back even when an assert fails. Later
                // tests then run without the state server.
                GameSparksSettings.ConnectToStateServer = false;
                StateServer.Version = Application.version;
            }
        }

        [Fact]
        public void StateServerAnswerThatIsNotJsonIsAskedForAgain()
        {
            // A state server on another loopback address that answers the state with a body that is not JSON.
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.2:10000/");
            listener.Start();
            int requests = 0;
            // The thread is marked as background so it cannot keep the process alive after the
            // test.
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        // Only paths ending in /state/ are counted and answered with 200. Any
                        // other path gets 404, and every reply body is the plain word
                        // "maintenance".
                        if (context.Request.Url.AbsolutePath.EndsWith("/state/")) System.Threading.Interlocked.Increment(ref requests);
                        context.Response.StatusCode = context.Request.Url.AbsolutePath.EndsWith("/state/") ? 200 : 404;
                        context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("maintenance"));
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // Closing the listener makes GetContext throw, and that ends the thread.
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
            // Points the game's web requests at the listener's loopback address. The finally block
            // puts back 127.0.0.1.
            UnityEngine.Networking.UnityWebRequest.Address = "127.0.0.2";
            GameSparksSettings.ConnectToStateServer = true;
            try
            {
                Boot();
                SignIn();
                Click("MainCanvas/PlayButton");
                // Two /state/ requests within the limit show that the answer that was not JSON led
                // to the state being requested again.
                Until(() => requests >= 2, 5);
            }
            finally
            {
                GameSparksSettings.ConnectToStateServer = false;
                UnityEngine.Networking.UnityWebRequest.Address = "127.0.0.1";
                listener.Close();
            }
        }

        [Fact]
        public void SettingsLinkVkChooseTheOtherAccountAndUnlink()
        {
            // This account is bound to VK user 1001, the id VkApi.Login signs in with unless
            // UserId is changed. Linking VK therefore finds this account and offers to switch to
            // it.
            Backend.Accounts.Add(new Account { id = "other", userName = "other", password = "secret", displayName = "Other", vkId = "1001",
                bought = new bool[4], characterCards = new int[4], slots = new[] { new[] { "", "", "" }, new[] { "", "", "" }, new[] { "", "", "" }, new[] { "", "", "" } },
                chests = new System.Text.Json.Nodes.JsonObject[4], chestEnds = new long[4] });
            Backend.Accounts[0].bought[0] = true;
            SignIn();
            Click("MainCanvas/Head/Content/IconSettings");
            Click("MainCanvas/Settings(Clone)/Window/VkGroupButton");
            // The group button records the group in VkApi.OpenedGroups.
            Assert.NotEmpty(VkApi.OpenedGroups);
            Click("MainCanvas/Settings(Clone)/Window/VkLinkButton");
            Until(() => Shows("MainCanvas/AccountSelectWindow(Clone)/UseOtherButton/Text: Use Other"));
            Click("MainCanvas/AccountSelectWindow(Clone)/UseOtherButton");
            Until(() => Shows("MainCanvas/Head/Content/PlayerName: Other"));
            See("MainCanvas/Settings(Clone)/Window/VkLinkButton/Text: Log out of VK");

            // Clicking the link button while Other is signed in logs out of VK and leads back to
            // the Guest entry as a button.
            Click("MainCanvas/Settings(Clone)/Window/VkLinkButton");
            Until(() => Shows("[button] " + Guest));
            Assert.False(VkApi.IsLoggedIn());
        }

        [Fact]
        public void CharacterIsSelectedAndUnlockedWithGoldOrSentToTheShop()
        {
            SignIn();
            Click("MainCanvas/Characters/BigGuy");
            See(Skills + "CharacterDesc/NameText: Big Guy");
            // Big Guy costs 75 of the 100 gold, leaving 25. Scout costs 150, more than remains, so
            // its buy button opens the shop's gold offers instead and Scout stays unbought.
            See(Skills + "CharacterProgress/BuyButton/Cost: 75");
            Click(Skills + "CharacterProgress/BuyButton");
            Until(() => Shows("MainCanvas/Head/Content/GoldText: 25"));
            Assert.Equal(CharacterType.BigGuy, lobby.LocalProfile.curCharacterType);

            Click("MainCanvas/Characters/Scout");
            See(Skills + "CharacterProgress/BuyButton/Cost: 150");
            Click(Skills + "CharacterProgress/BuyButton");
            See("MainCanvas/Shop/Content/gold_100/NameText: 100 gold");
            Assert.False(lobby.LocalProfile.charactersInfo.GetCharacterInfo(CharacterType.Scout).isBought);
        }

        [Fact]
        public void SkillsAreEquippedUpgradedOrSentToTheShop()
        {
            var account = SignIn();
            Click("MainCanvas/Characters/Head/CustomizeButton");
            See(Cards + "0(Clone)#3/Name: Turret");
            Click(Cards + "0(Clone)#3/AbilityImage");
            Click(Skills + "ActiveSkills/Slot2");
            // Clicking a card and then a slot equips that card. Dragging another card onto the
            // same slot replaces it.
            Until(() => lobby.LocalProfile.skillSet.skills[2]?.Code == "skill_turret");
            Assert.True(Player.Drag(Cards + "0(Clone)/AbilityImage", Skills + "ActiveSkills/Slot2"));
            Until(() => lobby.LocalProfile.skillSet.skills[2]?.Code == "skill_defencemode");
            Click(Skills + "ActiveSkills/Slot2");
            See("MainCanvas/SkillDescriptionWindow/Window/AbilityName: Defence mode");
            // The description window's Equip button on an equipped skill removes it from every
            // slot.
            Click("MainCanvas/SkillDescriptionWindow/Window/Equip");
            Until(() => lobby.LocalProfile.skillSet.skills.All(s => s?.Code != "skill_defencemode"));

            Click(Cards + "0(Clone)#2/BottomImage/UpgradeButton");
            // Upgrading Shot costs 10 of the 200 silver and raises it to level 2.
            Until(() => Shows("MainCanvas/Head/Content/SilverText: 190"));
            Assert.Equal(2, SkillSystem.skills["skill_shot"].level);

            // With 2 turret cards and 5 silver the upgrade does not go through, and the shop's
            // silver offers open.
            account.cards["skill_turret"] = 2;
            account.silver = 5;
            RefreshProfile();
            Click(Cards + "0(Clone)#3/BottomImage/UpgradeButton");
            See("MainCanvas/Shop/Content/silver_200/NameText: 200 silver");
        }

        [Fact]
        public void ChestOpensEarlyForGoldAndFreeWhenDue()
        {
            var account = SignIn();
            Click("MainCanvas/ChestSlots/Slot0");
            See("MainCanvas/ChestView/NameText: Wooden chest");
            // Opening early costs 3 gold, so 100 becomes 97. Closing the reward view leaves the
            // slot empty.
            See("MainCanvas/ChestView/Buttons/OpenForGoldButton/CostText: 3");
            Click("MainCanvas/ChestView/Buttons/OpenForGoldButton");
            Until(() => Shows("MainCanvas/RewardView/ContentBg/ViewPort/Content/0(Clone)/Mask/HeadText: Silver"));
            Until(() => Shows("MainCanvas/Head/Content/GoldText: 97"));
            Click("MainCanvas/RewardView/ButtonBack");
            Until(() => Shows("MainCanvas/ChestSlots/Slot0/NameText: Empty slot"));

            // A silver chest that ends now shows "Ready to open". It opens free and gives its 70
            // silver.
            account.chests[1] = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(@"{""name"":""chest_silver"",""crackingTime"":10800,""reward"":{""currencies"":[{""name"":""Silver"",""quantity"":70}]}}");
            account.chestEnds[1] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            RefreshProfile();
            See("MainCanvas/ChestSlots/Slot1/TimeText: Ready to open");
            Click("MainCanvas/ChestSlots/Slot1");
            Click("MainCanvas/ChestView/Buttons/OpenFreeButton");
            Until(() => Shows("MainCanvas/RewardView/ContentBg/ViewPort/Content/0(Clone)/CountText: x70"));
        }

        [Fact]
        public void ShopSellsSilverForGoldAndRefusesUnpaidGold()
        {
            SignIn();
            Click("MainCanvas/ButtonsGroup/Shop");
            Click("MainCanvas/Shop/Content/gold_100/BuyButton");
            // Buying gold fails with "The purchase failed". Then silver_200 costs 10 gold: silver
            // goes 200 to 400 and gold goes 100 to 90.
            Until(() => Shows("MainCanvas/Shop/MessageText: The purchase failed"));
            Click("MainCanvas/Head/Content/IconSilver");
            Click("MainCanvas/Shop/Content/silver_200/BuyButton");
            Until(() => Shows("MainCanvas/Head/Content/SilverText: 400"));
            See("MainCanvas/Head/Content/GoldText: 90");
        }

        [Fact]
        public void ShopChestIsOpenedAtOnce()
        {
            var account = SignIn();
            Click("MainCanvas/Characters/BigGuy");
            Click("MainCanvas/Characters/OpenShopButton");
            See("MainCanvas/Shop/Content/chest_wooden_offer/CostText: 300");
            // The 300-silver chest offer is off while the account has 200 silver. After silver is
            // raised to 1400 and the profile refreshed, buying it opens the chest view straight
            // away.
            Until(() => Shows("[button, off] MainCanvas/Shop/Content/chest_wooden_offer/BuyButton"));
            account.silver = 1400;
            RefreshProfile();
            Click("MainCanvas/Shop/Content/chest_wooden_offer/BuyButton");
            Until(() => Shows("MainCanvas/ChestView/NameText: Wooden chest"));
            Until(() => Shows("MainCanvas/Head/Content/SilverText: 11")); // 1,400 less 300, with the chest's 20-40
            Click("MainCanvas/ChestView/Buttons/OpenFreeButton");
            Until(() => Shows("MainCanvas/RewardView/HeaderText: Purchase"));
        }

        [Fact]
        public void WeeklyTournamentShowsRewardsThenGivesThemWithChests()
        {
            var account = SignIn();
            Click("MainCanvas/WeeklyEventInfoWindow/CurrentEventInfo/RewardsButton");
            See("MainCanvas/TournamentsView/RewardsText: Top 1: 100 Gold");
            Click("MainCanvas/TournamentsView/BackButton");

            // Moving Backend's clock on a week ends the tournament. The top prize of 100 gold
            // comes through chests, taking gold from 100 to 200, and the screen then offers to
            // sign up again.
            Backend.TimeShift = TimeSpan.FromDays(7);
            lobby.UpdateWeeklyEventInfo();
            Until(() => Shows("MainCanvas/WeeklyEventInfoWindow/GetRewardScreen/GetRewardButton/ResultComment: Get reward"));
            Click("MainCanvas/WeeklyEventInfoWindow/GetRewardScreen/GetRewardButton");
            Until(() => Shows("MainCanvas/WeeklyEventRewardWindow/OpenChestsButton/Text: Open chests"));
            Click("MainCanvas/WeeklyEventRewardWindow/OpenChestsButton");
            Until(() => Shows("MainCanvas/RewardView/HeaderText"));
            Until(() => Shows("MainCanvas/Head/Content/GoldText: 200"));
            Click("MainCanvas/RewardView/ButtonBack");
            Until(() => Shows("MainCanvas/WeeklyEventInfoWindow/GetRewardScreen/GetRewardButton/ResultComment: Sign up"));
            Click("MainCanvas/WeeklyEventInfoWindow/GetRewardScreen/GetRewardButton");
            Until(() => Shows("MainCanvas/WeeklyEventInfoWindow/CurrentEventInfo/PlaceLabel: 1"));
        }

        [Fact]
        public void RatingWindowShowsTheLeaguesAndTheLeaderboards()
        {
            SignIn();
            Click("MainCanvas/Head/Content/ButtonOpenRating");
            // The second league card shows the 100 - 199 bounds. Switching to the gold board
            // removes the Guest1 line.
            See("MainCanvas/RatingWindow/RatingMap/LeagueCard1/NameText: Bronze 1");
            See("MainCanvas/RatingWindow/RatingMap/LeagueCard2/BordersText: 100 - 199");
            Click("MainCanvas/RatingWindow/Buttons/Rating");
            See("MainCanvas/RatingWindow/Rating/Standing/FirstPlacesNames: Guest1");
            Click("MainCanvas/RatingWindow/Rating/ButtonGold");
            Assert.False(Shows("MainCanvas/RatingWindow/Rating/Standing/FirstPlacesNames: Guest1"));
            Click("MainCanvas/RatingWindow/BackButton");
            See("[button] MainCanvas/PlayButton");
        }

        [Fact]
        public void NewsWindowTabsLinksAndTheUnseenMarker()
        {
            SignIn();
            See("MainCanvas/NewsBanner/FeedText: The weekly tournament has begun");
            Assert.NotNull(Player.Find("MainCanvas/ButtonsGroup/Messages/Marker"));
            Click("MainCanvas/ButtonsGroup/Messages");
            // The window opens on tab 4. Each of tabs 0 to 4 is then clicked, and a text must show
            // on each.
            See("MainCanvas/NewsWindow/Screens/4/ViewPort/Content/Text: Matches now load faster");
            for (int tab = 0; tab < 5; tab++)
            {
                Click("MainCanvas/NewsWindow/Buttons/" + tab);
                See("MainCanvas/NewsWindow/Screens/" + tab + "/ViewPort/Content/Text");
            }
            See("MainCanvas/NewsWindow/Screens/4/ViewPort/Content/Text");
            // Opening the news clears the marker, and it stays cleared after a fresh Boot and
            // sign-in. Tab 0's button leads to the rating window.
            Assert.Null(Player.Find("MainCanvas/ButtonsGroup/Messages/Marker"));
            Click("MainCanvas/NewsWindow/Buttons/0");
            Click("MainCanvas/NewsWindow/Screens/0/ViewPort/Content/Button");
            See("MainCanvas/RatingWindow/RatingMap/LeagueCard1/NameText: Bronze 1");

            Boot();
            SignIn();
            Assert.Null(Player.Find("MainCanvas/ButtonsGroup/Messages/Marker"));
        }

        [Fact]
        public void PlayShowsTheSearchCancelledByButtonOrEscapeAndAFailureShowsTheErrorScreen()
        {
            SignIn();
            Click("MainCanvas/PlayButton");
            Until(() => Shows("MainCanvas/MatchSearching(Clone)/Timer/TimeCounter"));
            // The map button does not end the search; the cancel button and Escape each return to
            // the play button.
            Click("MainCanvas/MatchSearching(Clone)/MapButton");
            EngineLoop.Run(3);
            Click("MainCanvas/MatchSearching(Clone)/CancelButton");
            Until(() => Shows("[button] MainCanvas/PlayButton"));

            Click("MainCanvas/PlayButton");
            Until(() => Shows("MainCanvas/MatchSearching(Clone)/Timer/TimeCounter"));
            Key("Escape");
            Until(() => Shows("[button] MainCanvas/PlayButton"));

            // With a matchmaking time of 100, 31 s of searching end on the error screen.
            Backend.MatchmakingTime = 100;
            Click("MainCanvas/PlayButton");
            EngineLoop.Run(31);
            See("[button] MainCanvas/ErrorScreen(Clone)/Button");
        }

        [Fact]
        public void EscapeClosesTheTopWindow()
        {
            SignIn();
            Click("MainCanvas/ButtonsGroup/Shop");
            // Each Escape closes only the top window: first the shop, then the skill description
            // before the skills window, then the skills window itself, and last the chest view.
            Key("Escape");
            Assert.False(Shows("MainCanvas/Shop/Content"));
            Click("MainCanvas/Characters/Head/CustomizeButton");
            Click(Skills + "ActiveSkills/Slot0");
            See("MainCanvas/SkillDescriptionWindow/Window/AbilityName: Shot");
            Key("Escape");
            Assert.False(Shows("MainCanvas/SkillDescriptionWindow/Window"));
            See(Cards + "0(Clone)#2/Name: Shot");
            Key("Escape");
            Assert.False(Shows(Skills));
            Click("MainCanvas/ChestSlots/Slot0");
            Key("Escape");
            Assert.False(Shows("MainCanvas/ChestView"));
            Until(() => Shows("[button] MainCanvas/PlayButton"));
        }
    }
}
