/*
 * Shows the play button and runs a client-side search display on top of the lobby's matchmaking
 * status. Play starts a "DeathMatch" search from the idle state. Update, called each frame and
 * once from the constructor, keeps the button visible only in a finished status. After a match is
 * found, Update steps fakeState from Search to Found, timed by stateTime, and then loads the
 * multiplayer game.
 */
using Client.Analytics;
using Client.MonoBehaviours;
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    internal class MatchMaking
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly PlayButton playButton;
        private float stateTime;
        /// <summary>
        /// Local display state kept apart from the server status: Idle until Play, Search after the
        /// request, Found once a match exists and the minimum search time has passed.
        /// </summary>
        private FakeState fakeState;

        public FakeState State => fakeState;

        public bool PlayButtonEnabled
        {
            get;
            set;
        }

        public bool MatchMakingAllowed
        {
            get;
            set;
        }

        internal MatchMaking(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
            playButton = new PlayButton(mainMenuManager, Play);

            Update();
        }

        internal void Update()
        {
            var networkReady = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && mainMenuManager.lobbyNetwork.IsAuthorized;
            playButton.Update();

            if(!networkReady)
            {
                return;
            }

            // stateTime only grows while connected and authorized, so a lost connection pauses the
            // search timing.
            stateTime += Time.deltaTime;

            switch(mainMenuManager.lobbyNetwork.MatchMakingStatus)
            {
                case MatchMakingStatus.Failed:
                case MatchMakingStatus.MatchCanceled:
                case MatchMakingStatus.MatchNotFound:
                    if(MatchMakingAllowed)
                    {
                        if(PlayButtonEnabled && !mainMenuManager.shop.IsVisible)
                        {
                            playButton.Show();
                        }
                        else
                        {
                            playButton.Hide();
                        }

                        fakeState = FakeState.Idle;
                    }
                    else
                    {
                        playButton.Hide();
                    }
                    break;

                case MatchMakingStatus.MatchFound:
                    playButton.Hide();
                    Main.ConnectToGamesparksRT();
                    if(fakeState == FakeState.Search)
                    {
                        // Found needs both a found match and a minimum elapsed time: with
                        // matchMakingTime 3, a match found after 1 second still shows Found only 4
                        // seconds after Play, and stateTime restarts from zero there.
                        if(stateTime >= Client.MonoBehaviours.Settings.Instance.matchMakingTime + 1.0f)
                        {
                            fakeState = FakeState.Found;
                            stateTime = 0.0f;

                            mainMenuManager.mainMenuAudioManager.PlayMatchFound();
                        }
                    }
                    break;

                default:
                    playButton.Hide();
                    break;
            }

            // One second after Found the game loads; Found is only reached from Search, so a match
            // reported while Idle never loads a game here.
            if(fakeState == FakeState.Found && stateTime >= 1.0f)
            {
                Main.LoadGame(Main.GameType.Multiplayer);
            }
        }

        public void Play()
        {
            if(fakeState == FakeState.Idle)
            {
                // Server state is reset before the status is checked, even when the status is not
                // one a search can start from.
                mainMenuManager.lobbyNetworkManager.ResetReceivedServerState();
                switch(mainMenuManager.lobbyNetwork.MatchMakingStatus)
                {
                    case MatchMakingStatus.Failed:
                    case MatchMakingStatus.MatchNotFound:
                    case MatchMakingStatus.MatchCanceled:
                        mainMenuManager.lobbyNetwork.StartMatchMaking("DeathMatch");
                        stateTime = 0.0f;
                        fakeState = FakeState.Search;
                        var analyticsData = new AnalyticsData("MatchSearchingStarted");
                        mainMenuManager.lobbyNetwork.SendAnalyticsEvent(analyticsData);
                        break;
                }
            }
        }

        public enum FakeState
        {
            Idle = 0,
            Search = 1,
            Found = 2
        }
    }
}
