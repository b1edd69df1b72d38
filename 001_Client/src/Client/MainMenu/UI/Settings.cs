/*
 * Builds the settings window and manages linking a VK account to the lobby profile. The link
 * button either logs out an already linked account and reloads the main menu, or locks every
 * button, makes sure VkApi has a session (waiting on a two-frame countdown in Update if needed),
 * and sends a link request. The response decides the next step: record the link, switch to the
 * account the server returned, or open an account select window that resends the request in
 * another LinkAccountMode. Update must run every frame for the countdown, the Escape key and the
 * link label.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Network;
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.UI;
using LinkedAccount = Client.Network.Profile.LinkedAccount;

namespace Client.MainMenu.UI
{
    internal class Settings
    {
        private readonly MainMenuManager mainMenuManager;
        /// <summary>
        /// Maps each linkable account type to its button, label and linked marker; only Vk is
        /// registered, and UpdateItems and the enable/disable helpers walk this map.
        /// </summary>
        private readonly Dictionary<LinkedAccount, LinkAccountItem> items = new Dictionary<LinkedAccount, LinkAccountItem>();

        private readonly GameObject settingsObject;

        private byte waitVkLogin;
        private GameObject accountSelectWindow;
        /// <summary>
        /// Buttons locked together with the link button during a request; index 0 is also what
        /// Update checks before letting Escape close the window.
        /// </summary>
        private readonly Button[] otherButtons;

        public const int VkGamesGroup = 120730815;
        public const int VkAppGroup = 165617396;
        /// <summary>
        /// Set while a link request is in flight so Update does not turn the link button back on
        /// from the network state.
        /// </summary>
        private bool buttonsDisabled;

        internal Settings(MainMenuManager mainMenuManager)
        {
            this.mainMenuManager = mainMenuManager;

            settingsObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainMenu/Settings"), mainMenuManager.canvasTransform, false);
            var window = settingsObject.transform.Find("Window");

            var closeButton = window.Find<Button>("CloseButton");
            closeButton.onClick.AddListener(() =>
            {
                settingsObject.SetActive(false);
            });

            var vkGamesButton = window.Find<Button>("VkGamesButton");
            vkGamesButton.onClick.AddListener(() =>
            {
                VkApi.OpenGroup(VkGamesGroup);
            });

            var vkGroupButton = window.Find<Button>("VkGroupButton");
            vkGroupButton.onClick.AddListener(() =>
            {
                VkApi.OpenGroup(VkAppGroup);
            });

            var linkVkItem = new LinkAccountItem { button = window.Find<Button>("VkLinkButton"), buttonText = window.Find<Client.UI.ITextMeshProUGUIAdapter>("VkLinkButton/Text"), linkedImage = window.Find<Image>("VkLinkedImage") };
            otherButtons = new Button[] { window.Find<Button>("VkInviteButton"), vkGamesButton, vkGroupButton, closeButton };

            linkVkItem.button.onClick.AddListener(LinkVkAccountButtonClicked);
            items.Add(LinkedAccount.Vk, linkVkItem);

            settingsObject.SetActive(false);

            // Forced so the label is written at creation; without it an unlinked account would
            // match the default isLinkedOnLastUpdate of false and the label would never be set.
            UpdateItems(true);
        }

        internal void Show()
        {
            settingsObject.SetActive(true);
            // Moves the window to the end of the canvas children so it draws above the other menu
            // elements.
            settingsObject.transform.SetAsLastSibling();
        }

        private void LinkVkAccountButtonClicked()
        {
            // Clicking while linked acts as a logout: the VK session and the lobby session both
            // end and the main menu reloads.
            if(mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Contains(LinkedAccount.Vk))
            {
                VkApi.Logout();
                mainMenuManager.lobbyNetwork.Logout();

                settingsObject.SetActive(false);

                Main.LoadMainMenu();

                return;
            }

            DisableButtons();
            if(VkApi.IsLoggedIn())
            {
                LinkVkAccount(LinkAccountMode.DontReplaceOther);
            }
            else
            {
                // The VK session is checked on the second Update after Login, which sends the
                // request or releases the buttons.
                waitVkLogin = 2;
                VkApi.Login();
            }
        }

        private void LinkVkAccount(LinkAccountMode linkAccountMode)
        {
            mainMenuManager.lobbyNetwork.LinkVkAccountRequest(VkApi.AccessToken, linkAccountMode, response =>
            {
                // Any open account select window is closed on every response, errors included,
                // since its buttons were locked when it sent this request.
                if(accountSelectWindow != null)
                {
                    Object.Destroy(accountSelectWindow);
                    accountSelectWindow = null;
                }

                if(response.HasError)
                {
                    Debug.LogError($"VK Link request error: {response.error}");
                }
                else
                {
                    if(response.result == Network.Responses.Lobby.LinkAccountResponse.Result.LinkedToCurrentAccount || response.result == Network.Responses.Lobby.LinkAccountResponse.Result.AlreadyLinkedToCurrentAccount)
                    {
                        // Capacity is one more than the current list to fit the added Vk entry;
                        // the Contains check keeps Vk from appearing twice when the server reports
                        // it was already linked.
                        var linkedAccounts = new List<LinkedAccount>(mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Length + 1);
                        linkedAccounts.AddRange(mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts);
                        if(!linkedAccounts.Contains(LinkedAccount.Vk))
                        {
                            linkedAccounts.Add(LinkedAccount.Vk);
                        }
                        mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts = linkedAccounts.ToArray();
                        // Only a fresh link takes the account name the server sent and pushes the
                        // profile back.
                        if(response.result == Network.Responses.Lobby.LinkAccountResponse.Result.LinkedToCurrentAccount)
                        {
                            mainMenuManager.lobbyNetwork.LocalProfile.displayName = response.existsAccountName;
                            mainMenuManager.lobbyNetwork.UpdateProfile();
                        }
                    }
                    else if(response.result == Network.Responses.Lobby.LinkAccountResponse.Result.ReturnedOtherAccount)
                    {
                        var linkedAccounts = new List<LinkedAccount>(mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Length + 1);
                        linkedAccounts.AddRange(mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts);
                        if(!linkedAccounts.Contains(LinkedAccount.Vk))
                        {
                            linkedAccounts.Add(LinkedAccount.Vk);
                        }
                        mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts = linkedAccounts.ToArray();

                        // The server handed back another existing account, so the client logs in
                        // with the returned credentials; buttons come back only when that login
                        // finishes, hence the early return.
                        mainMenuManager.lobbyNetwork.Login(response.login, response.password, loginResponse =>
                        {
                            EnableButtons();

                            if(!loginResponse.HasError)
                            {
                                mainMenuManager.lobbyNetwork.UpdateProfile();
                            }
                        });
                        return;
                    }
                    else
                    {
                        // Any other result leaves the buttons locked while the player picks which
                        // account to keep in the select window.
                        CreateAccountSelectWindow(response.existsAccountName);
                        return;
                    }
                }

                EnableButtons();
            });
        }

        private void CreateAccountSelectWindow(string otherAccountName)
        {
            accountSelectWindow = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainMenu/AccountSelectWindow"), mainMenuManager.canvasTransform, false);

            var useMineButton = accountSelectWindow.transform.Find<Button>("UseMineButton");

            var useOtherButtonObject = accountSelectWindow.transform.Find("UseOtherButton").gameObject;
            var useOtherLabel = useOtherButtonObject.transform.Find<Text>("Text");
            useOtherLabel.text = LocalizationManager.GetFormat("link_account_use_other_button", otherAccountName);

            var useOtherButton = useOtherButtonObject.GetComponent<Button>();

            // Both choices lock the select window's buttons and resend the request with the chosen
            // mode; the response handler destroys the window.
            useMineButton.onClick.AddListener(() =>
            {
                useMineButton.interactable = false;
                useOtherButton.interactable = false;
                LinkVkAccount(LinkAccountMode.ReplaceOther);
            });

            useOtherButton.onClick.AddListener(() =>
            {
                useMineButton.interactable = false;
                useOtherButton.interactable = false;
                LinkVkAccount(LinkAccountMode.UseOther);
            });
        }

        private void DisableButtons()
        {
            buttonsDisabled = true;

            foreach(var item in items.Values)
            {
                item.button.interactable = false;
            }

            foreach(var item in otherButtons)
            {
                item.interactable = false;
            }
        }

        private void EnableButtons()
        {
            buttonsDisabled = false;

            foreach(var item in items.Values)
            {
                item.button.interactable = true;
            }

            foreach(var item in otherButtons)
            {
                item.interactable = true;
            }
        }

        private void UpdateItems(bool forceUpdate = false)
        {
            foreach(var item in items)
            {
                var linked = mainMenuManager.lobbyNetwork.LocalProfile.linkedAccounts.Contains(item.Key);
                // Labels are rewritten only when the linked state changes or when forced, for
                // example after a link response adds Vk to the profile.
                if(item.Value.isLinkedOnLastUpdate != linked || forceUpdate)
                {
                    item.Value.isLinkedOnLastUpdate = linked;

                    var localizationKey = linked ? "vk_logout" : "vk_auth";
                    item.Value.buttonText.Text = LocalizationManager.GetLocalizedValue(localizationKey);
                    item.Value.linkedImage.enabled = linked;
                }
            }
        }

        internal void Update()
        {
            if(Application.isEditor && Input.GetKeyDown(KeyCode.L))
            {
                mainMenuManager.lobbyNetwork.Logout();
                Main.LoadMainMenu();
            }

            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if(settingsObject.activeSelf)
                {
                    // Escape closes the window only while the buttons are enabled, so it stays
                    // open during a link request.
                    if(otherButtons[0].interactable)
                    {
                        settingsObject.SetActive(false);
                    }
                }
            }

            if(!buttonsDisabled)
            {
                var networkReady = mainMenuManager.lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected && mainMenuManager.lobbyNetwork.IsAuthorized;
                items[LinkedAccount.Vk].button.interactable = networkReady;
            }

            UpdateItems();

            if(waitVkLogin > 0)
            {
                waitVkLogin--;
                if(waitVkLogin == 0)
                {
                    if(VkApi.IsLoggedIn())
                    {
                        LinkVkAccount(LinkAccountMode.DontReplaceOther);
                    }
                    else
                    {
                        // VK login produced no session, so the locked buttons are released without
                        // sending a request.
                        EnableButtons();
                    }
                }
            }
        }

        private class LinkAccountItem
        {
            public bool isLinkedOnLastUpdate;
            public Button button;
            public Client.UI.ITextMeshProUGUIAdapter buttonText;
            public Image linkedImage;
        }
    }
}
