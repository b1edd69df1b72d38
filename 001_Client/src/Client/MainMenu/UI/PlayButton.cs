/*
 * Wraps the play button prefab that MenuView creates under the menu canvas and forwards its clicks
 * to the given handler. Show and Hide toggle the object and are guarded by the enabled flag, so
 * calling them every frame does nothing after the first change. Update makes the button clickable
 * only while connected and authorized.
 */
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    internal class PlayButton : MenuView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly Button button;

        internal PlayButton(MainMenuManager mainMenuManager, UnityEngine.Events.UnityAction onClick) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/PlayButton")
        {
            this.mainMenuManager = mainMenuManager;
            var playButtonGo = mainMenuManager.canvasTransform.Find("PlayButton").gameObject;
            button = Transform.GetComponent<Button>();
            button.onClick.AddListener(onClick);
            // Starts unclickable until the first Update checks the connection.
            button.interactable = false;
            Transform.GetComponent<CanvasGroup>().alpha = 1.0f;
        }

        internal void Update()
        {
            button.interactable = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && mainMenuManager.lobbyNetwork.IsAuthorized;
        }

        public override void Show()
        {
            if(enabled)
            {
                return;
            }

            Transform.gameObject.SetActive(true);

            enabled = true;
        }

        public override void Hide()
        {
            if(!enabled)
            {
                return;
            }

            Transform.gameObject.SetActive(false);

            enabled = false;
        }
    }
}
