/*
 * Drives the login window shown in the main menu while the lobby connection is not authorized. The
 * constructor builds the window only when not yet authorized. Its two buttons start either a VK
 * login through VkApi or a guest registration. Both paths hide the buttons and show a spinning
 * status indicator, then on the lobby response either restore the buttons or destroy the window.
 * Update must be called every frame: it enables the buttons only while connected, finishes a
 * pending VK login after a short frame delay, and, once no window exists, silently registers a
 * guest whenever the connection is up but unauthorized.
 */
using System;
using Client.Network;
using Client.Network.Lobby;
using Client.Network.Responses.Lobby;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Client.MainMenu.UI
{
    internal class Authorization
    {
        private readonly MainMenuManager mainMenuManager;

        /// <summary>
        /// Null whenever no login UI is shown, either because the player was already authorized at
        /// construction or because the window was destroyed after a login; Update treats null as
        /// the cue for the automatic guest login.
        /// </summary>
        private GameObject authorizationWindow;

        private GameObject vkButtonObject;
        private GameObject guestButtonObject;
        private Button vkButton;
        private Button guestButton;
        private Text stateText;
        private RectTransform stateImageTransform;

        /// <summary>
        /// Frame countdown set to 2 after VkApi.Login; Update decrements it once per call and reads
        /// the VK result when it reaches zero, so the check happens on the second Update after the
        /// click.
        /// </summary>
        private byte waitVkLogin;
        /// <summary>
        /// True from sending a login request until its callback runs; Update skips the VK countdown
        /// and the automatic guest login while it is set, so requests don't overlap.
        /// </summary>
        private bool authorizationInProgress;

        internal Authorization(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;
            if (!mainMenuManager.lobbyNetwork.IsAuthorized)
                CreateAuthorizationWindow();
        }

        private void CreateAuthorizationWindow()
        {
            authorizationWindow = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainMenu/AuthorizationWindow"), mainMenuManager.canvasTransform, false);

            stateText = authorizationWindow.transform.Find<Text>("State");
            stateText.enabled = false;

            stateImageTransform = authorizationWindow.transform.Find<RectTransform>("StateImage");
            stateImageTransform.gameObject.SetActive(false);

            vkButtonObject = authorizationWindow.transform.Find("VkButton").gameObject;
            guestButtonObject = authorizationWindow.transform.Find("GuestButton").gameObject;

            vkButton = vkButtonObject.GetComponent<Button>();
            // Buttons are hidden first so a second click cannot start another login; if VkApi
            // already has a session the lobby login starts at once, otherwise the result is
            // checked later through waitVkLogin.
            vkButton.onClick.AddListener(() =>
            {
                HideAuthButtons();
                if(VkApi.IsLoggedIn())
                {
                    LoginVk();
                }
                else
                {
                    stateImageTransform.gameObject.SetActive(true);
                    stateText.enabled = true;
                    stateText.text = "Ожидание платформы VK...";

                    waitVkLogin = 2;
                    VkApi.Login();
                }
            });

            guestButton = guestButtonObject.GetComponent<Button>();
            guestButton.onClick.AddListener(() =>
            {
                HideAuthButtons();
                RegisterGuestAccount();
            });
        }

        private void HideAuthButtons()
        {
            vkButtonObject.SetActive(false);
            guestButtonObject.SetActive(false);
        }

        private void ShowAuthButtons()
        {
            vkButtonObject.SetActive(true);
            guestButtonObject.SetActive(true);
        }

        private void RegisterGuestAccount()
        {
            stateImageTransform.gameObject.SetActive(true);
            stateText.enabled = true;
            stateText.text = "Регистрация аккаунта гостя...";

            authorizationInProgress = true;
            mainMenuManager.lobbyNetwork.LoginGuest(response =>
            {
                authorizationInProgress = false;

                // On failure the indicator is cleared and the buttons come back so the player can
                // choose again; on success the window is destroyed and nulled.
                if(response.HasError)
                {
                    Debug.LogError($"Account registration error! Details: {response.error}");

                    stateImageTransform.gameObject.SetActive(false);
                    stateText.enabled = false;

                    ShowAuthButtons();
                }
                else
                {
                    stateImageTransform.gameObject.SetActive(false);
                    stateText.enabled = false;

                    Object.Destroy(authorizationWindow);
                    authorizationWindow = null;
                }
            });
        }

        private void LoginVk()
        {
            stateImageTransform.gameObject.SetActive(true);
            stateText.enabled = true;
            stateText.text = "Получение информации об аккаунте VK...";

            authorizationInProgress = true;
            // The access token is read at call time, so this runs only after VkApi.IsLoggedIn has
            // returned true.
            mainMenuManager.lobbyNetwork.LoginVk(VkApi.AccessToken, response =>
            {
                authorizationInProgress = false;

                if(response.HasError)
                {
                    Debug.LogError($"VK auth failed! Details: {response.error}");

                    stateImageTransform.gameObject.SetActive(false);
                    stateText.enabled = false;

                    ShowAuthButtons();
                }
                else
                {
                    stateImageTransform.gameObject.SetActive(false);
                    stateText.enabled = false;

                    Object.Destroy(authorizationWindow);
                    authorizationWindow = null;
                }
            });
        }

        internal void Update()
        {
            // While the window exists it is removed as soon as the connection reports
            // authorization by any route; otherwise the buttons follow the connection state and
            // the status image spins one full turn per second.
            if(authorizationWindow != null)
            {
                if(mainMenuManager.lobbyNetwork.IsAuthorized)
                {
                    Object.Destroy(authorizationWindow);
                    authorizationWindow = null;
                }
                else
                {
                    var networkReady = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected;
                    vkButton.interactable = networkReady;
                    guestButton.interactable = networkReady;

                    if(stateImageTransform.gameObject.activeSelf)
                    {
                        stateImageTransform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), 360.0f * Time.deltaTime);
                    }
                }
            }

            if(mainMenuManager.lobbyNetwork.IsAuthorized || authorizationInProgress)
            {
                return;
            }

            if(waitVkLogin > 0)
            {
                waitVkLogin--;
                // At zero the VK result decides: a session continues into the lobby login, no
                // session restores the buttons. A nonzero value returns early, so the guest login
                // below cannot fire during the wait.
                if(waitVkLogin == 0)
                {
                    if(VkApi.IsLoggedIn())
                    {
                        LoginVk();
                    }
                    else
                    {
                        stateImageTransform.gameObject.SetActive(false);
                        stateText.enabled = false;
                        ShowAuthButtons();
                    }
                }
                else
                {
                    return;
                }
            }

            // With no window on screen, for example when the menu opened already authorized and
            // the session was later lost, a guest account is requested without any UI; errors are
            // only logged and a later frame tries again.
            if(authorizationWindow == null && mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && mainMenuManager.lobbyNetwork.IsAuthorized == false && authorizationInProgress == false)
            {
                authorizationInProgress = true;
                mainMenuManager.lobbyNetwork.LoginGuest(response =>
                {
                    authorizationInProgress = false;

                    if(response.HasError)
                    {
                        Debug.LogError($"Account registration error! Details: {response.error}");
                    }
                });
            }
        }
    }
}
