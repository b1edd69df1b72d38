/*
 * Gives the menu tests a booted program to drive. Each test's constructor resets the backend, logs
 * out of VK, turns off the state server connection and marks the tutorial as played. It then boots
 * the scenes and waits for the guest button. SignIn clicks that button and returns the backend
 * account whose id matches the profile received. RefreshProfile asks the lobby for the profile
 * again and waits until it is updated. Click and Key act, then step one frame so the result shows
 * before the next check.
 */
using System;
using System.Linq;
using GameSparks.Server;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program as the host boots it (Main builds MainMenuManager), played through clicks, keys and the screen.
    /// </summary>
    public abstract class MenuTest : EngineTest
    {
        protected const string Guest = "MainCanvas/AuthorizationWindow(Clone)/GuestButton";
        protected GameSparksInitializer lobby;

        protected MenuTest()
        {
            Backend.Reset();
            VkApi.Logout();
            GameSparksSettings.ConnectToStateServer = false;
            // A new id for each test, so every test starts as a device the reset backend has not
            // seen.
            SystemInfo.deviceUniqueIdentifier = "device-" + Guid.NewGuid().ToString("N");
            // The first game (the tutorial) has been played here: the program starts with the menu.
            PlayerPrefs.SetInt("tutorial_state", 1);
            Boot();
        }

        protected void Boot()
        {
            EngineLoop.Reset();
            lobby = Scenes.Boot().GetComponent<GameSparksInitializer>();
            Until(() => Player.Find(Guest) != null);
        }

        protected Account SignIn()
        {
            Until(() => Shows("[button] " + Guest));
            Click(Guest);
            Until(() => lobby.ProfileReceived && Shows("MainCanvas/Head/Content/PlayerName: Guest"));
            EngineLoop.Step();
            return Backend.Accounts.Single(a => a.id == lobby.LocalProfile.id);
        }

        protected void RefreshProfile()
        {
            // Waiting out any request already in progress means the Updated status awaited next
            // belongs to this refresh.
            Until(() => lobby.RequestingProfileStatus != Client.Network.Lobby.RequestingProfileStatus.InProgress);
            lobby.UpdateProfile();
            Until(() => lobby.RequestingProfileStatus == Client.Network.Lobby.RequestingProfileStatus.Updated);
            EngineLoop.Step();
        }

        protected static void Click(string path)
        {
            Assert.True(Player.Click(path), "nothing to click at " + path);
            EngineLoop.Step();
        }

        protected static void Key(string key)
        {
            Player.Key(key);
            EngineLoop.Step();
        }
    }
}
