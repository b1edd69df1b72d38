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
        const string Skills = "MainCanvas/SkillsWindow/";
        const string Cards = Skills + "SkillsList/ViewPort/Content/";

        [Fact]
        public void StartSignsInAndShowsTheMenu()
        {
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
            Backend.Reachable = false;
            EngineLoop.Run(6);
            Assert.True(Shows("MainCanvas/LobbyConnectionCanvas(Clone)/Window/Border/Text: Connecting to the server... 5 s")
                || Shows("LobbyConnectionCanvas(Clone)/Window/Border/Text: Connecting to the server... 5 s"));
            EngineLoop.Run(30);
            Assert.True(Player.Screen().Any(l => l.EndsWith("The server is not reachable")));
            Backend.Reachable = true;
            Until(() => !Player.Screen().Any(l => l.Contains("LobbyConnectionCanvas")));
        }

        [Fact]
        public void StateServerAsksForAnUpdateBeforeAMatch()
        {
            StateServer.Start(10000);
            StateServer.Version = Application.version;
            GameSparksSettings.ConnectToStateServer = true;
            GameSparksSettings.ApiKey = "stack";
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
                GameSparksSettings.ConnectToStateServer = false;
                StateServer.Version = Application.version;
            }
        }
    }
}
