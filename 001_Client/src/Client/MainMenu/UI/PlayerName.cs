/*
 * Keeps the header name label in step with the lobby profile: Update writes the local display name
 * while connected and authorized and an empty string otherwise, so no stale name stays after a
 * disconnect.
 */
using Client.Network;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Client.MainMenu.UI
{
    internal class PlayerName
    {
        private readonly MainMenuManager mainMenuManager;

        private readonly ITextMeshProUGUIAdapter playerName;

        internal PlayerName(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
            playerName = mainMenuManager.canvasTransform.FindChildComponent<ITextMeshProUGUIAdapter>("Head/Content/PlayerName");
        }

        internal void Update()
        {
            if(mainMenuManager.lobbyNetwork.NetworkStatus != LobbyNetworkStatus.Connected || !mainMenuManager.lobbyNetwork.IsAuthorized)
            {
                playerName.Text = "";
            }
            else
            {
                playerName.Text = mainMenuManager.lobbyNetwork.LocalProfile.displayName;
            }
        }
    }
}
