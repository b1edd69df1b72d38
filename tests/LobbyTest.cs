/*
 * Each test gets a fresh Backend, empty analytics records and a device id no other test uses. The
 * constructor returns only once the lobby reports Connected. Call, SignIn and RefreshProfile turn
 * callback-based requests into blocking steps by stepping frames until the awaited state appears.
 */
using System;
using System.Linq;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using GameSparks.RT;
using GameSparks.Server;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A scene object with GameSparksRTUnity and GameSparksInitializer, over the backend stand-in, frames stepped.
    /// </summary>
    public abstract class LobbyTest : EngineTest
    {
        protected readonly GameSparksInitializer lobby;

        protected LobbyTest()
        {
            Backend.Reset();
            DevToDev.Analytics.Events.Clear();
            DevToDev.Analytics.UserData.Clear();
            SystemInfo.deviceUniqueIdentifier = "device-" + Guid.NewGuid().ToString("N");
            var go = new GameObject("GameSparks");
            go.AddComponent<GameSparksRTUnity>();
            lobby = go.AddComponent<GameSparksInitializer>();
            Until(() => lobby.NetworkStatus == LobbyNetworkStatus.Connected);
        }

        /// <summary>Sends a request and steps frames until its callback.</summary>
        protected static T Call<T>(Action<Action<T>> request)
        {
            // The callback only stores the response and marks done. Until then steps frames until
            // that happens, and the stored response is returned.
            T result = default(T);
            bool done = false;
            request(r =>
            {
                result = r;
                done = true;
            });
            Until(() => done);
            return result;
        }

        protected Account SignIn()
        {
            // LoginGuest itself is passed as the request. The profile is then fetched, and the
            // Backend account with the profile's id is returned so a test can edit it directly.
            Assert.False(Call<LoginResponse>(lobby.LoginGuest).HasError);
            lobby.UpdateProfile();
            Until(() => lobby.ProfileReceived);
            return Backend.Accounts.Single(a => a.id == lobby.LocalProfile.id);
        }

        protected void RefreshProfile()
        {
            // First waits for any profile request already in progress to finish, then asks again
            // and waits for this request to report Updated.
            Until(() => lobby.RequestingProfileStatus != RequestingProfileStatus.InProgress);
            lobby.UpdateProfile();
            Until(() => lobby.RequestingProfileStatus == RequestingProfileStatus.Updated);
        }
    }
}
