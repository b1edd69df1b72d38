/*
 * Drives the main menu: it builds every menu view and 3D scene object, connects their events to
 * its handlers, and reacts to lobby network events and responses. The constructor wires everything
 * up and picks the first screen. The per-frame Update polls the network and matchmaking state and
 * swaps screens to match, then updates each view. The enabledViews list, maintained through
 * ShowView, HideView and HideAll, records which views are on screen so that a new screen can hide
 * the old one. Stop detaches the handlers and makes Update a no-op, so it should be called before
 * the menu is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.MonoBehaviours;
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.MainMenu.UI.NewsWindow;
using Client.Network;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu
{
    /// <summary>
    /// Owns the main menu's views and moves between screens such as main, skills, shop, chest,
    /// reward, rating, news and match result. Most screen changes first hide the current views and
    /// then show the new ones, and they also set the play button, the head view state, the camera
    /// target and the 3D character's visibility.
    /// </summary>
    internal class MainMenuManager
    {
        internal readonly ILobbyNetwork lobbyNetwork;
        internal readonly LobbyNetworkManager lobbyNetworkManager;
        internal readonly MainMenuAudioManager mainMenuAudioManager;
        internal readonly Transform canvasTransform;
        internal readonly GooglePurchaseManager googlePurchaseManager;

        private readonly UI.Authorization authorization;
        private readonly UI.Settings settings;
        internal readonly UI.Shop shop;
        internal readonly UI.MatchMaking matchMaking;
        private readonly UI.PlayerName playerName;
        private readonly UI.SkillsWindow.SkillsWindow skillsWindow;
        private readonly UI.SkillsDescriptionWindow skillsDescriptionWindow;
        private readonly UI.WeeklyEventInfoWindow weeklyEventInfoWindow;
        private readonly UI.MatchSearchingScreen matchSearchingScreen;
        private readonly UI.WeeklyEventRewardWindow weeklyEventRewardWindow;
        private readonly UI.SelectCharacterView selectCharacterView;
        private readonly UI.NewsManager newsManager;
        /// <summary>
        /// Matchmaking status from the previous connected frame. Update compares it with the
        /// current status so that the error screen opens only on the change into Failed, not on
        /// every frame that stays Failed.
        /// </summary>
        private MatchMakingStatus lastMatchMakingStatus;
        private readonly UI.MatchStartErrorScreen matchStartErrorScreen;
        internal readonly UI.HeadView headView;
        private readonly UI.ChestsView chestsView;
        private readonly UI.MatchResultView.MatchResultView matchResultView;
        private readonly UI.ChestView chestView;
        private readonly UI.RewardView rewardView;
        private readonly ChestAnimController chest3d;
        private readonly MenuCamera menuCam;
        private readonly Character3d character3d;
        private readonly UI.WeeklyEvent.TournamentsView tournamentView;
        private readonly UI.NewLeagueWindow.NewLeagueWindow newLeagueWindow;
        private readonly UI.Rating.RatingWindow ratingWindow;
        private readonly UI.NewsWindow.NewsWindow newsWindow;
        private readonly UI.Background background;
        private readonly UI.ButtonsGroup buttonsGroup;
        

        private GameObject loadingScreen;
        /// <summary>
        /// Extra per-frame listeners updated at the end of Update. Null entries are removed from
        /// the list when they are met.
        /// </summary>
        private List<IUpdatable> observers;
        /// <summary>
        /// Set by Stop. Once true, Update returns at once.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// Blocks a second open-character request while one is in flight. The request callback
        /// clears it.
        /// </summary>
        private bool waitingOpenCharacterResp;
        /// <summary>
        /// Blocks a second select-character request while one is in flight. The response callback
        /// clears it before checking for an error.
        /// </summary>
        private bool waitingForSelectCharacterResp;
        /// <summary>
        /// Views shown through ShowView and not yet hidden through HideView or HideAll. ShowView
        /// adds a view only once, so the list has no duplicates.
        /// </summary>
        private readonly List<IMenuView> enabledViews = new List<IMenuView>();
        /// <summary>
        /// Reward chests still to open in the tournament-reward sequence. OnOpenChestsClick fills
        /// it and OpenChests removes one chest per call.
        /// </summary>
        private Queue<ChestInfo> chestsQueue = new Queue<ChestInfo>();

        /// <summary>
        /// Requires MainCanvas, Reward_box, Character3d and BackCanvas to be present in the scene,
        /// because their components are fetched by name. Views that take this manager are created
        /// before the ones that only take the canvas transform.
        /// </summary>
        internal MainMenuManager(ILobbyNetwork lobbyNetwork)
        {
            this.lobbyNetwork = lobbyNetwork;
            lobbyNetworkManager = new LobbyNetworkManager(lobbyNetwork);
            mainMenuAudioManager = new MainMenuAudioManager();
            canvasTransform = GameObject.Find("MainCanvas").transform;
            googlePurchaseManager = new GooglePurchaseManager(this);

            var loadingScreenPrefab = Resources.Load<GameObject>("Prefabs/Loading/LoadingCanvas");
            // The loading canvas stays up until Update first sees a Connected network status and
            // destroys it.
            loadingScreen = GameObject.Instantiate(loadingScreenPrefab);

            observers = new List<IUpdatable>();

            authorization = new UI.Authorization(this);

            shop = new UI.Shop(this);
            // The shop is created and then hidden at once, so it exists for later ShowShop calls
            // without appearing on the first screen.
            HideView(shop);

            matchMaking = new UI.MatchMaking(this);
            headView = new UI.HeadView(this);
            settings = new UI.Settings(this);
            playerName = new UI.PlayerName(this);
            chestsView = new UI.ChestsView(canvasTransform);
            matchResultView = new UI.MatchResultView.MatchResultView(canvasTransform);
            chestView = new UI.ChestView(canvasTransform);
            rewardView = new UI.RewardView(canvasTransform);
            tournamentView = new UI.WeeklyEvent.TournamentsView(canvasTransform);
            chest3d = GameObject.Find("Reward_box").GetComponent<ChestAnimController>();
            character3d = new Character3d(GameObject.Find("Character3d").transform);
            weeklyEventInfoWindow = new UI.WeeklyEventInfoWindow(canvasTransform);
            newLeagueWindow = new UI.NewLeagueWindow.NewLeagueWindow(canvasTransform);
            newsWindow = new UI.NewsWindow.NewsWindow(canvasTransform);
            background = GameObject.Find("BackCanvas").GetComponent<UI.Background>();
            
            // Characters flagged comingSoon get no button on the reward view. Any other character
            // gets a button leading to customization. The same choice is repeated in Update,
            // OnSelectCharacterTypeClick and the chest-opening paths.
            if (!Settings.Instance.GetCharacterSettings(lobbyNetwork.LocalProfile.curCharacterType).comingSoon)
            {
                rewardView.SetButtonType(UI.RewardView.ButtonType.ToCustomize);
            }
            else
            {
                rewardView.SetButtonType(UI.RewardView.ButtonType.None);
            }

            menuCam = UnityEngine.Object.FindObjectOfType<MenuCamera>();
            weeklyEventRewardWindow = new UI.WeeklyEventRewardWindow(canvasTransform);
            matchSearchingScreen = new UI.MatchSearchingScreen(this);
            selectCharacterView = new UI.SelectCharacterView(canvasTransform);
            ratingWindow = new UI.Rating.RatingWindow(canvasTransform);

            buttonsGroup = new UI.ButtonsGroup(canvasTransform);
            buttonsGroup.AddListener(UI.ButtonTheme.Shop, ShowShopGold);
            buttonsGroup.AddListener(UI.ButtonTheme.Messages, ShowNewsWindow);
            // The Messages button shows a marker while the news window still has an unseen screen.
            // OnNewsScreenOpened refreshes the marker.
            buttonsGroup.SetMarker(UI.ButtonTheme.Messages, newsWindow.GetHasUnseenScreen());

            headView.OnSettingsClick += settings.Show;
            headView.OnRatingButtonClick += ShowRatingScreen;
            selectCharacterView.OnSelectCharacterButton += OnSelectCharacterTypeClick;
            selectCharacterView.OnToCustomizeButton += OnToCustomizeClick;
            selectCharacterView.OnOpenShopButton += ShowShopChests;
            newsManager = new UI.NewsManager(this);

            skillsWindow = new UI.SkillsWindow.SkillsWindow(canvasTransform.GetComponent<Canvas>());
            skillsWindow.onSkillEquipRequest += OnSkillEquipInSlotRequest;
            // Plain assignment, unlike the += used for the other skills-window events, so this
            // replaces any handler set earlier.
            skillsWindow.onSkillDescriptionRequest = OnSkillDescriptionRequest;
            skillsWindow.OnBackClick += HideSkillsView;
            skillsWindow.OnOpenCharacterClick += OnOpenCharacterClick;
            skillsWindow.OnSkillSelected += UpdateSelectCharacterMarkers;
            skillsWindow.OnSkillUpgradeClick += OnSkillUpgradeRequest;

            skillsDescriptionWindow = new UI.SkillsDescriptionWindow(canvasTransform);
            skillsDescriptionWindow.onSkillEquipRequest += OnSkillEquipRequest;
            skillsDescriptionWindow.onSkillUpgradeRequest += OnSkillUpgradeRequest;

            matchStartErrorScreen = new UI.MatchStartErrorScreen(canvasTransform);
            // A failed match validation result shows the match start error screen as soon as the
            // menu opens.
            if (Main.MatchValidationStatus != Client.BalanceServices.MatchValidationStatus.Success)
            {
                matchStartErrorScreen.Show();
            }

            chestsView.OnSlotClick += OnChestSlotClick;
            weeklyEventInfoWindow.OnGetRewardButton += OnGetWeeklyEventReward;
            weeklyEventInfoWindow.OnInfoButton += ShowTournamentInfo;
            weeklyEventInfoWindow.OnEventTimerElapsed += OnWeeklyEventTimerElapsed;
            tournamentView.OnBackButtonClick += ShowMainScreen;
            matchResultView.OnContinueClick += OnMatchResultContinue;
            matchResultView.OnLeagueReceived += OnNewLeague;

            chestView.OnOpenForFreeClick += OnOpenChestFreeClick;
            chestView.OnOpenForGoldClick += OnOpenChestGoldClick;

            ratingWindow.OnBackButton += ShowMainScreen;
            ratingWindow.OnPositionsScreenEnabled += OnPositionsScreenEnabled;
            ratingWindow.OnRatingMapEnabled += OnRatingMapEnabled;

            // Sets the global shader vector _Zone to (0, 0, float.MaxValue, float.MaxValue) for
            // every shader that reads it.
            Shader.SetGlobalVector("_Zone", new Vector4(0f, 0f, float.MaxValue, float.MaxValue));

            lobbyNetwork.OnWeeklyEventInfoUpdate += OnWeeklyEventInfoUpdate;
            lobbyNetwork.OnMatchResultReceived += OnMatchResultReceived;
            lobbyNetwork.OnChestSlotsUpdated += OnChestSlotsUpdate;
            lobbyNetwork.OnCharactersInfoUpdated += OnCharacterInfoUpdated;
            lobbyNetwork.OnRatingSystemInfoUpdated += OnRatingSystemInfoUpdated;

            weeklyEventRewardWindow.OnOpenChestsClick += OnOpenChestsClick;
            rewardView.OnToCustomizeClick += OnToCustomizeClick;
            rewardView.OnNextButtonClick += OpenChests;
            newLeagueWindow.OnContinueClick += OnNewLeagueWindowContinue;

            newsWindow.OnScreenLinkClick += OnNewsWindowLink;
            newsWindow.OnScreenOpened += OnNewsScreenOpened;

            headView.Show();

            // With no pending match result the normal main screen is shown. With a pending result
            // the result screen is shown instead, through the same handler the network event uses.
            if (lobbyNetwork.MatchResultInfo == null)
            {
                ShowView(chestsView);
                ShowView(newsManager);
                ShowView(selectCharacterView);
                ShowView(weeklyEventInfoWindow);

                matchMaking.PlayButtonEnabled = true;
                ShowView(buttonsGroup);
            }
            else
            {
                OnMatchResultReceived();
            }


            // If the profile arrived before the menu was built, the network events for it have
            // already fired, so the character, weekly event and rating views are filled here by
            // hand.
            if (lobbyNetwork.ProfileReceived)
            {
                OnCharacterInfoUpdated();
                var bought = lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(lobbyNetwork.LocalProfile.curCharacterType).isBought;
                character3d.SetCharacterType(lobbyNetwork.LocalProfile.curCharacterType, bought);
                weeklyEventInfoWindow.UpdateInfo(lobbyNetwork.LocalProfile);
                OnRatingSystemInfoUpdated();
            }

            // Called without a profile check. OnChestSlotsUpdate returns early when the slots
            // array is null.
            OnChestSlotsUpdate();

            var analyticData = new AnalyticsData("MainMenuLoaded");
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// The order matters. The network manager is updated first, and if the server state is not
        /// valid nothing else runs this frame, including the view updates, the Escape key and the
        /// background. Matchmaking state drives the searching screen only while connected and
        /// authorized.
        /// </summary>
        internal void Update()
        {
            if (stopped) return;

            // Editor-only shortcut: pressing B loads the balance test game and skips the rest of
            // this frame.
            if (Application.isEditor && Input.GetKeyDown(KeyCode.B))
            {
                Main.LoadGame(Main.GameType.BalanceTest);
                return;
            }

            lobbyNetworkManager.Update();
            if (!LobbyNetworkManager.ServerStateIsValid) return;

            authorization.Update();

            // When matchmaking is Failed for two frames in a row, lastMatchMakingStatus is already
            // Failed on the second frame, so the error screen is shown once, not again.
            if (lobbyNetwork.NetworkStatus == LobbyNetworkStatus.Connected)
            {
                if (lobbyNetwork.MatchMakingStatus == MatchMakingStatus.Failed &&
                    lastMatchMakingStatus != MatchMakingStatus.Failed)
                {
                    matchStartErrorScreen.Show();
                }

                lastMatchMakingStatus = lobbyNetwork.MatchMakingStatus;

                UnityEngine.Object.Destroy(loadingScreen);
                if (lobbyNetwork.IsAuthorized)
                {
                    // Idle after a search means the search has ended. The main screen views are
                    // restored and the selected character is selected again from fresh profile
                    // info.
                    if (matchMaking.State == UI.MatchMaking.FakeState.Idle)
                    {
                        if (matchSearchingScreen.Enabled)
                        {
                            HideView(matchSearchingScreen);
                            ShowView(weeklyEventInfoWindow);
                            ShowView(chestsView);
                            ShowView(newsManager);
                            ShowView(selectCharacterView);
                            var comingSoon = Settings.Instance.GetCharacterSettings(lobbyNetwork.LocalProfile.curCharacterType).comingSoon;
                            var type = selectCharacterView.SelectedType;
                            var info = lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(type);
                            selectCharacterView.SelectType(info);
                            headView.Show();
                            selectCharacterView.ShowHead();
                            if (!comingSoon)
                            {
                                rewardView.SetButtonType(UI.RewardView.ButtonType.ToCustomize);
                            }
                            else
                            {
                                rewardView.SetButtonType(UI.RewardView.ButtonType.None);
                            }

                            character3d.CancelMatchSearchingPose();
                            menuCam.LookAtCharacter(false);
                        }

                        // A profile refresh is requested on every idle frame in which no request
                        // is pending. While a request is in progress, none is sent.
                        if (lobbyNetwork.RequestingProfileStatus == RequestingProfileStatus.Idle ||
                            lobbyNetwork.RequestingProfileStatus == RequestingProfileStatus.Failed)
                        {
                            lobbyNetwork.UpdateProfile();
                        }
                    }
                    else if (matchMaking.State == UI.MatchMaking.FakeState.Search)
                    {
                        // The switch to the searching screen happens only on the first Search
                        // frame. Later frames only update the screen.
                        if (!matchSearchingScreen.Enabled)
                        {
                            HideAll();
                            headView.Hide();
                            ShowView(matchSearchingScreen);
                            character3d.SetMatchSearchingPose();
                            menuCam.LookAtCharacter(true);
                        }

                        matchSearchingScreen.Update();
                    }
                    else
                    {
                        // Any state other than Idle or Search marks the search as successful and
                        // hides the searching screen.
                        matchSearchingScreen.SetSuccessState();
                        HideView(matchSearchingScreen);
                    }
                }
                else
                {
                    HideView(matchSearchingScreen);
                }
            }

            settings.Update();
            matchMaking.Update();
            playerName.Update();
            headView.Update();
            shop.Update();
            character3d.Update();
            chestsView.Update();
            newsManager.Update();
            chestView.Update();
            rewardView.Update();
            tournamentView.Update();
            matchResultView.Update();
            ratingWindow.Update();

            // Removing at i-- keeps the index on the next element. For example, with [A, null, B],
            // index 1 is removed, i returns to 0, the loop moves on to index 1, and B is updated.
            for (var i = 0; i < observers.Count; i++)
            {
                if (observers[i] == null)
                {
                    Debug.LogWarning("Observer == null, removing it from the list...");
                    observers.RemoveAt(i--);
                    continue;
                }

                observers[i].Update();
            }

            weeklyEventInfoWindow.Update();

            // The skills window is rebuilt whenever its skill-set version differs from the
            // profile's, which picks up changes made by equip or upgrade requests.
            if (lobbyNetwork.ProfileReceived &&
                skillsWindow.SkillSetVersion != lobbyNetwork.LocalProfile.skillSet.version)
            {
                var type = selectCharacterView.SelectedType;
                skillsWindow.Init(lobbyNetwork.LocalProfile, type);
                skillsDescriptionWindow.UpdateSkills(lobbyNetwork.LocalProfile);
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessEscapeButton();
            }

            // Matchmaking is allowed only once the profile exists and the character being viewed
            // is the profile's current character. Viewing a different character blocks it.
            matchMaking.MatchMakingAllowed = lobbyNetwork.ProfileReceived &&
                                             selectCharacterView.SelectedType == lobbyNetwork.LocalProfile.curCharacterType;

            // The background follows the 3D character: CurCharacter while it is enabled, New
            // otherwise.
            var backType = character3d.Enabled ? UI.BackType.CurCharacter : UI.BackType.New;
            background.SetType(backType);
        }

        /// <summary>
        /// Detaches the handlers this manager attached to its views and to the network, clears the
        /// reward view's continue action, and sets stopped so that later Update calls do nothing.
        /// </summary>
        internal void Stop()
        {
            lobbyNetworkManager.HideWindow();
            chestsView.OnSlotClick -= OnChestSlotClick;
            chestView.OnOpenForFreeClick -= OnOpenChestFreeClick;
            chestView.OnOpenForGoldClick -= OnOpenChestGoldClick;
            weeklyEventInfoWindow.OnGetRewardButton -= OnGetWeeklyEventReward;
            weeklyEventInfoWindow.OnInfoButton -= ShowTournamentInfo;
            weeklyEventInfoWindow.OnEventTimerElapsed -= OnWeeklyEventTimerElapsed;
            tournamentView.OnBackButtonClick -= ShowMainScreen;
            selectCharacterView.OnSelectCharacterButton -= OnSelectCharacterTypeClick;
            selectCharacterView.OnToCustomizeButton -= OnToCustomizeClick;
            selectCharacterView.OnOpenShopButton -= ShowShopChests;
            matchResultView.OnContinueClick -= OnMatchResultContinue;
            matchResultView.OnLeagueReceived -= OnNewLeague;

            lobbyNetwork.OnWeeklyEventInfoUpdate -= OnWeeklyEventInfoUpdate;
            lobbyNetwork.OnMatchResultReceived -= OnMatchResultReceived;
            lobbyNetwork.OnChestSlotsUpdated -= OnChestSlotsUpdate;
            lobbyNetwork.OnCharactersInfoUpdated -= OnCharacterInfoUpdated;
            lobbyNetwork.OnRatingSystemInfoUpdated -= OnRatingSystemInfoUpdated;

            rewardView.OnToCustomizeClick -= OnToCustomizeClick;
            rewardView.OnNextButtonClick -= OpenChests;
            rewardView.onContinueButtonClick = null;
            weeklyEventRewardWindow.OnOpenChestsClick -= OnOpenChestsClick;
            skillsWindow.OnBackClick -= HideSkillsView;
            skillsWindow.OnOpenCharacterClick -= OnOpenCharacterClick;

            headView.OnSettingsClick -= settings.Show;
            headView.OnRatingButtonClick -= ShowRatingScreen;

            buttonsGroup.RemoveListener(UI.ButtonTheme.Shop, ShowShopGold);
            buttonsGroup.RemoveListener(UI.ButtonTheme.Messages, ShowNewsWindow);
            newLeagueWindow.OnContinueClick -= OnNewLeagueWindowContinue;
            ratingWindow.OnBackButton -= ShowMainScreen;
            ratingWindow.OnPositionsScreenEnabled -= OnPositionsScreenEnabled;
            ratingWindow.OnRatingMapEnabled -= OnRatingMapEnabled;

            newsWindow.OnScreenLinkClick -= OnNewsWindowLink;
            newsWindow.OnScreenOpened -= OnNewsScreenOpened;

            stopped = true;
        }

        /// <summary>
        /// Network callback: refreshes the weekly event panel from the current local profile.
        /// </summary>
        private void OnWeeklyEventInfoUpdate()
        {
            var profile = lobbyNetwork.LocalProfile;

            weeklyEventInfoWindow.UpdateInfo(profile);
        }

        /// <summary>
        /// Needs both the match result and the rating info. If either is null, nothing changes.
        /// Otherwise all views are replaced by the result screen and the play button is disabled.
        /// </summary>
        private void OnMatchResultReceived()
        {
            var resultInfo = lobbyNetwork.MatchResultInfo;
            var ratingInfo = lobbyNetwork.LocalProfile.ratingSystemInfo;

            if (ratingInfo == null || resultInfo == null)
            {
                return;
            }

            matchMaking.PlayButtonEnabled = false;
            HideAll();
            character3d.Hide();
            matchResultView.Init(resultInfo, ratingInfo, lobbyNetwork.LocalProfile.displayName);
            ShowView(matchResultView);
        }

        /// <summary>
        /// Network callback, also called once from the constructor. It does nothing until the
        /// profile holds a slots array.
        /// </summary>
        private void OnChestSlotsUpdate()
        {
            var slots = lobbyNetwork.LocalProfile.ChestSlotsInfo.Slots;
            if (slots == null)
            {
                return;
            }

            chestsView.Init(slots);
        }

        /// <summary>
        /// Picks the tournament reward with the smallest place requirement that still covers the
        /// player's rank. For example, with rank 7 and requirements 1, 10 and 50, the 1 fails, 10
        /// is taken, and 50 is skipped as larger. If nothing covers the rank, or the event has no
        /// reward flag, a sign-up request is sent instead. An event id of 0 throws.
        /// </summary>
        private void OnGetWeeklyEventReward()
        {
            var weeklyInfo = lobbyNetwork.LocalProfile.lastWeeklyEventInfo;
            if (weeklyInfo.id == 0)
            {
                throw new Exception($"Try get weekly event reward with id {weeklyInfo.id}");
            }

            // First throws if no participant is the local player, so the event info must include
            // the local player.
            var place = weeklyInfo.participants.First(participant => participant.isLocalPlayer).rank;
            // int.MaxValue marks that no reward has been found yet. The check below relies on that
            // marker.
            var rewardInfo = new TournamentRewardInfo { placeRequirement = int.MaxValue };
            foreach (var tournamentReward in weeklyInfo.rewardsInfo)
            {
                if (tournamentReward.placeRequirement >= place &&
                    rewardInfo.placeRequirement > tournamentReward.placeRequirement)
                {
                    rewardInfo = tournamentReward;
                }
            }

            if (!weeklyInfo.reward || rewardInfo.placeRequirement == int.MaxValue)
            {
                lobbyNetwork.WeeklyEventSignUpRequest(resp =>
                {
                    if (resp.HasError)
                    {
                        throw new Exception(resp.error);
                    }
                });
                return;
            }

            // The reward window is shown right away, and the claim request runs alongside it. Only
            // an error response throws.
            HideAll();
            weeklyEventRewardWindow.Init(place, weeklyInfo.totalPlayers, rewardInfo);

            matchMaking.PlayButtonEnabled = false;

            ShowView(weeklyEventRewardWindow);
            character3d.Hide();

            lobbyNetwork.GetWeeklyEventRewardRequest(response =>
            {
                if (response.HasError)
                {
                    throw new Exception(response.error);
                }
            });

            {
                var analyticData = new AnalyticsData("GetWeeklyEventRewardRequest");
                lobbyNetwork.SendAnalyticsEvent(analyticData);
            }
        }

        /// <summary>
        /// Clicking the character already selected does nothing. Otherwise the view is updated for
        /// the new character. Unbought characters open the skills view. Only a bought character
        /// that is not coming soon sends a select request, and only when no earlier select request
        /// is still waiting.
        /// </summary>
        internal void OnSelectCharacterTypeClick(CharacterType characterType)
        {
            if (selectCharacterView.SelectedType == characterType) return;
            var comingSoon = Settings.Instance.GetCharacterSettings(characterType).comingSoon;
            var info = lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(characterType);
            selectCharacterView.SelectType(info);
            if (!comingSoon)
            {
                rewardView.SetButtonType(UI.RewardView.ButtonType.ToCustomize);
            }
            else
            {
                rewardView.SetButtonType(UI.RewardView.ButtonType.None);
            }

            // A coming-soon character has no skills screen, so an open skills window is closed,
            // and the skills window is not rebuilt for that character.
            if (comingSoon && skillsWindow.IsVisible)
            {
                HideSkillsView();
            }

            if (!comingSoon)
            {
                skillsWindow.Init(lobbyNetwork.LocalProfile, characterType);
            }

            character3d.SetCharacterType(characterType, info.isBought);

            if (!lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(characterType).isBought)
            {
                ShowSkillsView();
            }

            if (comingSoon || !lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(characterType).isBought) return;

            if (waitingForSelectCharacterResp)
            {
                return;
            }

            waitingForSelectCharacterResp = true;
            lobbyNetwork.SelectCharacterTypeRequest(characterType, response =>
            {
                waitingForSelectCharacterResp = false;
                if (response.HasError)
                {
                    throw new Exception(response.error);
                }
            });

            var analyticData = new AnalyticsData("SelectCharacterType").AddParam("type", characterType.ToString());
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// HideAll leaves selectCharacterView on screen but removes it from enabledViews, so
        /// ShowView adds it back to keep the tracking right.
        /// </summary>
        private void ShowSkillsView()
        {
            HideAll(selectCharacterView);
            ShowView(skillsWindow);
            ShowView(selectCharacterView);
            headView.SetStateBack();
            matchMaking.PlayButtonEnabled = true;
            selectCharacterView.HideHead();
            character3d.Show();
        }

        /// <summary>
        /// Puts back the character header hidden by ShowSkillsView, then returns to the main
        /// screen.
        /// </summary>
        private void HideSkillsView()
        {
            selectCharacterView.ShowHead();
            ShowMainScreen();
        }

        /// <summary>
        /// Opens the description window on top of the current views without hiding them, and
        /// reports the skill code to analytics.
        /// </summary>
        private void OnSkillDescriptionRequest(Skill skill)
        {
            skillsDescriptionWindow.SetSkillAndGoods(skill, lobbyNetwork.LocalProfile);
            ShowView(skillsDescriptionWindow);
            var analyticData = new AnalyticsData("SkillDescriptionRequest").AddParam("skillName", skill.Code.ToString());
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// Sends the slot chosen in the skills window straight to the network without checking it,
        /// and logs the skill and slot number.
        /// </summary>
        private void OnSkillEquipInSlotRequest(Skill skill, int slot)
        {
            lobbyNetwork.SetSkillSlot(skill.Code, slot);
            var analyticData = new AnalyticsData("SkillEquipRequest").AddParam("skillName", skill.Code.ToString())
                .AddParam("slotNum", slot.ToString());
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// A skill that is already equipped is sent with slot -1. Otherwise the first empty slot
        /// among indices 0 to 2 of the profile's skill set is used. If all three are filled, -1 is
        /// sent as well. For example, with slots [A, null, C] a new skill goes to slot 1.
        /// </summary>
        private void OnSkillEquipRequest(Skill skill)
        {
            HideView(skillsDescriptionWindow);
            var analyticData =
                new AnalyticsData("SkillEquipRequest").AddParam("skillName", skill.Code.ToString());
            lobbyNetwork.SendAnalyticsEvent(analyticData);
            if (skill.isEquipped)
            {
                lobbyNetwork.SetSkillSlot(skill.Code, -1);
                return;
            }

            for (var i = 0; i < 3; i++)
            {
                if (lobbyNetwork.LocalProfile.skillSet.skills[i] == null)
                {
                    lobbyNetwork.SetSkillSlot(skill.Code, i);
                    return;
                }
            }

            lobbyNetwork.SetSkillSlot(skill.Code, -1);
        }

        /// <summary>
        /// GetCanUpgrade fills needSilver from the profile's silver, cast to int. If the player has
        /// too little silver, the silver shop opens. Otherwise an upgrade request is sent, and
        /// after a successful response the character's skill markers are refreshed.
        /// </summary>
        private void OnSkillUpgradeRequest(Skill skill)
        {
            int needSilver;
            int needCards;

            lobbyNetwork.LocalProfile.skillsInventory.GetCanUpgrade(skill, (int) lobbyNetwork.LocalProfile.silver,
                out needSilver, out needCards);

            if (needSilver > lobbyNetwork.LocalProfile.silver)
            {
                ShowShop("Silver");
            }
            else
            {
                lobbyNetwork.UpgradeSkill(skill.Code, resp =>
                {
                    if (!resp.HasError)
                    {
                        UpdateSelectCharacterMarkers();
                    }
                });
                var analyticData =
                    new AnalyticsData("SkillUpgradeRequest").AddParam("skillName", skill.Code.ToString());
                lobbyNetwork.SendAnalyticsEvent(analyticData);
            }
        }

        /// <summary>
        /// Clicking an empty slot does nothing. Any other slot opens the chest details and turns
        /// the camera from the character to the 3D chest.
        /// </summary>
        private void OnChestSlotClick(int slotNum)
        {
            var info = lobbyNetwork.LocalProfile.ChestSlotsInfo.Slots[slotNum];
            if (info.IsEmpty) return;
            chestView.Init(info, false);
            HideAll();
            chestView.HeaderOnly = false;
            ShowView(chestView);
            matchMaking.PlayButtonEnabled = false;
            chest3d.Show(null);
            menuCam.LookAtChest();
            character3d.Hide();

            var analyticData = new AnalyticsData("ChestSlotClick").AddParam("slotNum", slotNum);
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// Wraps a purchased chest in a new slot info whose end time is now, then shows it in the
        /// same chest view used for slot clicks.
        /// </summary>
        public void ShowBoughtChest(ChestInfo chestInfo)
        {
            var newChestInfo = new ChestSlotInfo
            {
                chest = chestInfo,
                endTime = DateTime.Now
            };
            chestView.HeaderOnly = false;
            chestView.Init(newChestInfo, false);
            HideAll();
            ShowView(chestView);
            matchMaking.PlayButtonEnabled = false;
            chest3d.Show(null);
            menuCam.LookAtChest();
            character3d.Hide();
        }

        /// <summary>
        /// A match result chest with an empty name means no chest was won, so the menu goes back to
        /// the main screen. Otherwise the most recently involved slot is shown. If its chest does
        /// not match, the mismatch is logged and that slot is shown anyway.
        /// </summary>
        private void OnMatchResultContinue()
        {
            HideView(matchResultView);
            var chest = lobbyNetwork.MatchResultInfo.chest;
            if (!string.IsNullOrEmpty(chest.name))
            {
                var slotInfo = lobbyNetwork.LocalProfile.ChestSlotsInfo.GetLastOneInvolved();
                if (slotInfo.IsEmpty || chest.name != slotInfo.chest.name)
                {
                    Debug.LogError("incorrect slot");
                }

                chestView.Init(slotInfo, true);
                chestView.HeaderOnly = false;
                ShowView(chestView);
                chest3d.Show(null);
                menuCam.LookAtChest();
                character3d.Hide();
            }
            else
            {
                ShowMainScreen();
            }
        }

        /// <summary>
        /// Passes forcibly = true to the open request, the flag used for paying with gold.
        /// </summary>
        private void OnOpenChestGoldClick(ChestSlotInfo slotInfo)
        {
            OnOpenChestClick(slotInfo, true);
            var analyticData = new AnalyticsData("OpenChestForGoldRequest");
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// The free button opens the chest only when its cracking cost is 0. With any remaining
        /// cost the chest view is simply closed.
        /// </summary>
        private void OnOpenChestFreeClick(ChestSlotInfo slotInfo)
        {
            if (slotInfo.GetCrackingCost() == 0)
            {
                OnOpenChestClick(slotInfo, false);
                var analyticData = new AnalyticsData("OpenChestFreeRequest");
                lobbyNetwork.SendAnalyticsEvent(analyticData);
            }
            else
            {
                HideChestView();
            }
        }

        /// <summary>
        /// A cracking time of -1 skips both the gold check and the server request, and the reward
        /// is shown directly. For other chests, a cost above the player's gold opens the gold shop
        /// and puts the character back in place of the chest. Otherwise the open request is sent,
        /// and failure statuses in its response are only logged. The reward view appears when the
        /// chest-opening animation ends, whatever the response says.
        /// </summary>
        private void OnOpenChestClick(ChestSlotInfo slotInfo, bool forcibly)
        {
            if (slotInfo.chest.crackingTime != -1f)
            {
                if (slotInfo.GetCrackingCost() > lobbyNetwork.LocalProfile.gold)
                {
                    ShowShop("Gold");
                    chest3d.Hide(character3d.Show);
                    menuCam.LookAtCharacter(false);
                    return;
                }

                lobbyNetwork.OpenChestRequest(slotInfo.SlotNum, forcibly, resp =>
                {
                    if (resp.status == OpenChestResponse.Status.NotEnoughGold)
                    {
                        Debug.Log("Not enough gold");
                        return;
                    }

                    if (resp.status == OpenChestResponse.Status.ConcurrentAccessError)
                    {
                        Debug.LogWarning("Concurrent access detected");
                        return;
                    }

                    if (resp.status == OpenChestResponse.Status.UnknownError)
                    {
                        Debug.LogError(resp.error);
                        return;
                    }
                });
            }

            HideView(chestView);
            rewardView.onBackClick = () => HideRewardView();
            rewardView.Init(slotInfo.chest.reward);
            if (Settings.Instance.GetCharacterSettings(lobbyNetwork.LocalProfile.curCharacterType).comingSoon)
            {
                rewardView.SetButtonType(UI.RewardView.ButtonType.None);
            }
            else
            {
                rewardView.SetButtonType(UI.RewardView.ButtonType.ToCustomize);
            }

            chest3d.Open(() => { ShowView(rewardView); });
        }

        /// <summary>
        /// Shows the view and records it in enabledViews once, even if ShowView is called
        /// repeatedly for the same view.
        /// </summary>
        private void ShowView(IMenuView view)
        {
            view.Show();
            if (!enabledViews.Contains(view))
            {
                enabledViews.Add(view);
            }
        }

        private void HideView(IMenuView view)
        {
            view.Hide();
            enabledViews.Remove(view);
        }

        /// <summary>
        /// Hides every tracked view except those in ignoreList, compared by reference, then clears
        /// enabledViews completely. Ignored views stay on screen but are no longer tracked, so
        /// callers that keep them call ShowView on them again. It also resets the head view to its
        /// main state.
        /// </summary>
        private void HideAll(params IMenuView[] ignoreList)
        {
            foreach (var view in enabledViews)
            {
                var needSkip = false;
                foreach (var ignore in ignoreList)
                {
                    if (ignore == view)
                    {
                        needSkip = true;
                        break;
                    }
                }

                if (needSkip) continue;
                view.Hide();
            }

            enabledViews.Clear();
            headView.SetStateMain();
        }

        /// <summary>
        /// The "Chest" category is filled through FillVirtualCategory. Every other category name,
        /// such as "Gold" or "Silver", goes through FillCategory.
        /// </summary>
        internal void ShowShop(string category)
        {
            HideAll(shop);
            ShowView(shop);
            if (category.Equals("Chest"))
            {
                shop.FillVirtualCategory(category);
            }
            else
            {
                shop.FillCategory(category);
            }
            headView.SetStateBack();
            character3d.Hide();
        }

        /// <summary>
        /// Switches from any screen to the skills view. The 3D chest is hidden and the character is
        /// shown once the chest has gone.
        /// </summary>
        internal void OnToCustomizeClick()
        {
            HideAll(selectCharacterView);
            chest3d.Hide(character3d.Show);
            menuCam.LookAtCharacter(false);
            ShowSkillsView();
            character3d.Show();
            
            var analytics = new AnalyticsData("OpenSkillsWindow");
            lobbyNetwork.SendAnalyticsEvent(analytics);
        }

        internal void HideShop()
        {
            ShowMainScreen();
        }

        /// <summary>
        /// The camera is turned and the chest hidden after ShowMainScreen, and the character is
        /// shown again through the chest's hide callback.
        /// </summary>
        private void HideChestView()
        {
            ShowMainScreen();
            menuCam.LookAtCharacter(false);
            chest3d.Hide(character3d.Show);
        }

        private void HideRewardView()
        {
            menuCam.LookAtCharacter(false);
            chest3d.Hide(character3d.Show);
            ShowMainScreen();
        }

        /// <summary>
        /// Escape closes only the topmost screen, checked in this priority order. The reward view
        /// is closed only when no queued chests remain, so Escape cannot skip the rest of a
        /// multi-chest sequence. On the main screen Escape does nothing.
        /// </summary>
        internal void ProcessEscapeButton()
        {
            if (skillsDescriptionWindow.IsVisible)
            {
                HideView(skillsDescriptionWindow);
            }
            else if (skillsWindow.IsVisible)
            {
                HideSkillsView();
            }
            else if (shop.IsVisible)
            {
                HideShop();
            }
            else if (chestView.IsVisible)
            {
                HideChestView();
            }
            else if (rewardView.IsVisible && chestsQueue.Count == 0)
            {
                HideRewardView();
            }
            else if (tournamentView.IsVisible || ratingWindow.IsVisible || newsWindow.IsVisible)
            {
                ShowMainScreen();
            }
        }

        /// <summary>
        /// Network callback: rebuilds the character selector from the profile and selects the
        /// profile's current character, replacing any other character being viewed.
        /// </summary>
        private void OnCharacterInfoUpdated()
        {
            var charType = lobbyNetwork.LocalProfile.curCharacterType;
            var info = lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(charType);
            character3d.SetCharacterType(lobbyNetwork.LocalProfile.curCharacterType, info.isBought);
            selectCharacterView.Init(lobbyNetwork.LocalProfile.charactersInfo, lobbyNetwork.LocalProfile.skillsInventory);
            selectCharacterView.SelectType(info);
        }

        /// <summary>
        /// Opens the current weekly tournament details together with the rating info, disables the
        /// play button, and sets the header's back state.
        /// </summary>
        private void ShowTournamentInfo()
        {
            HideAll();
            var weekly = lobbyNetwork.LocalProfile.curWeeklyEventInfo;
            var ratingSystemInfo = lobbyNetwork.LocalProfile.ratingSystemInfo;
            tournamentView.Init(weekly, ratingSystemInfo);
            ShowView(tournamentView);
            matchMaking.PlayButtonEnabled = false;
            headView.SetStateBack();
            character3d.Hide();


            var analyticData = new AnalyticsData("ShowTournamentInfoClick");
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// Copies the reward window's chests into the queue in order, after clearing any chests
        /// left from an earlier run. A null or empty chest list returns to the main screen.
        /// </summary>
        private void OnOpenChestsClick()
        {
            chestsQueue.Clear();
            if (weeklyEventRewardWindow.Chests == null || weeklyEventRewardWindow.Chests.Length == 0)
            {
                ShowMainScreen();
            }
            else
            {
                for (var i = 0; i < weeklyEventRewardWindow.Chests.Length; i++)
                {
                    chestsQueue.Enqueue(weeklyEventRewardWindow.Chests[i]);
                }

                OpenChests();
                
                var analyticData = new AnalyticsData("OpenTournamentRewardChests");
                lobbyNetwork.SendAnalyticsEvent(analyticData);
            }
        }

        /// <summary>
        /// Opens the next queued chest. It is also the reward view's next-chest handler. For
        /// example, with three queued chests the first two rewards show NextChest, and the third
        /// shows ToCustomize, or no button for a coming-soon character. The next call after that,
        /// with an empty queue, closes the chest view.
        /// </summary>
        private void OpenChests()
        {
            if (chestsQueue.Count == 0 && chestView.IsVisible)
            {
                HideChestView();
                return;
            }

            var chest = chestsQueue.Dequeue();
            HideAll();
            character3d.Hide();
            matchMaking.PlayButtonEnabled = false;
            rewardView.onBackClick = () => HideRewardView();

            // A chest still on screen from the previous reward is hidden before the next one is
            // shown.
            if (chest3d.IsVisible)
            {
                chest3d.Hide(null);
            }

            chestView.HeaderOnly = true;
            chestView.SetHeaderName(chest.name);
            ShowView(chestView);
            // The open animation is chained after the show animation, and the reward appears only
            // when the opening finishes. The button type is chosen inside the callback so that it
            // reads the queue count after this chest was removed.
            chest3d.Show(() =>
            {
                chest3d.Open(() =>
                {
                    HideView(chestView);
                    var comingSoon = Settings.Instance.GetCharacterSettings(lobbyNetwork.LocalProfile.curCharacterType).comingSoon;
                    if (chestsQueue.Count != 0)
                    {
                        rewardView.SetButtonType(UI.RewardView.ButtonType.NextChest);
                    }
                    else if (!comingSoon)
                    {
                        rewardView.SetButtonType(UI.RewardView.ButtonType.ToCustomize);
                    }
                    else
                    {
                        rewardView.SetButtonType(UI.RewardView.ButtonType.None);
                    }

                    rewardView.Init(chest.reward);
                    ShowView(rewardView);
                });
            });
            menuCam.LookAtChest();
        }

        /// <summary>
        /// The standard main screen. The three kept views are left visible during HideAll, then
        /// tracked again through ShowView along with the news manager and button group. It also
        /// turns the camera back to the character and enables the play button.
        /// </summary>
        private void ShowMainScreen()
        {
            HideAll(selectCharacterView, weeklyEventInfoWindow, chestsView);
            ShowView(selectCharacterView);
            ShowView(weeklyEventInfoWindow);
            ShowView(chestsView);
            ShowView(newsManager);
            ShowView(buttonsGroup);
            if (chest3d.IsVisible)
            {
                chest3d.Hide(null);
            }

            menuCam.LookAtCharacter(false);
            character3d.Show();
            matchMaking.PlayButtonEnabled = true;
            headView.SetStateMain();
            selectCharacterView.ShowHead();
        }

        /// <summary>
        /// The weekly event info is re-requested only when a current event exists, which the code
        /// tests as an id other than 0.
        /// </summary>
        private void OnWeeklyEventTimerElapsed()
        {
            if (lobbyNetwork.LocalProfile.curWeeklyEventInfo.id != 0)
            {
                lobbyNetwork.UpdateWeeklyEventInfo();
            }
        }

        /// <summary>
        /// A cost of 0 sends the request with costGold = false. Any cost above the player's gold
        /// opens the gold shop instead. The request is for the character viewed in the selector,
        /// and its callback rebuilds the skills window for the profile's current character and
        /// plays the unlock effects.
        /// </summary>
        private void OnOpenCharacterClick(float cost)
        {
            var costGold = cost != 0;

            if (waitingOpenCharacterResp)
            {
                return;
            }

            var gold = lobbyNetwork.LocalProfile.gold;

            if (cost > gold)
            {
                ShowShop("Gold");
                return;
            }

            waitingOpenCharacterResp = true;
            lobbyNetwork.OpenCharacterRequest(selectCharacterView.SelectedType, costGold, () =>
            {
                waitingOpenCharacterResp = false;
                skillsWindow.Init(lobbyNetwork.LocalProfile, lobbyNetwork.LocalProfile.curCharacterType);
                character3d.PlayCharacterUnlocked();
                mainMenuAudioManager.PlayCharacterUnlocked();
            });
        }

        /// <summary>
        /// Refreshes the skill markers of the character currently viewed in the selector.
        /// </summary>
        private void UpdateSelectCharacterMarkers()
        {
            var type = selectCharacterView.SelectedType;
            var info = lobbyNetwork.LocalProfile.charactersInfo.GetCharacterInfo(type);
            selectCharacterView.UpdateSkillsInfo(info);
        }

        private void ShowShopChests()
        {
            ShowShop("Chest");
        }

        /// <summary>
        /// Continues from the new-league window. Without a rating reward, the match result screen
        /// comes back. With a reward, the league's reward chest is named from the current rank and
        /// league indices and opened. Its continue button then returns to the match result screen.
        /// </summary>
        private void OnNewLeagueWindowContinue()
        {
            HideAll();
            var ratingInfo = lobbyNetwork.LocalProfile.ratingSystemInfo;
            if (ratingInfo.reward == null)
            {
                HideAll();
                ShowView(matchResultView);
                return;
            }

            var details = ratingInfo.GetUserRatingDetails();
            var chestName = ratingInfo.ranksInfo[details.currentRankNum].leagues[details.currentLeagueNum].rewardName;
            chestView.HeaderOnly = true;
            chestView.SetHeaderName(chestName);
            ShowView(chestView);
            menuCam.LookAtChest();
            character3d.Hide();
            chest3d.Show(() =>
            {
                chest3d.Open(() =>
                {
                    HideView(chestView);
                    rewardView.onContinueButtonClick = () =>
                    {
                        HideAll();
                        chest3d.Hide(null);
                        menuCam.LookAtCharacter(false);
                        ShowView(matchResultView);
                    };
                    rewardView.Init(ratingInfo.reward);
                    // The reward is cleared once it has been handed to the reward view, so a later
                    // new league or continue takes the no-reward path.
                    ratingInfo.reward = null;
                    rewardView.SetButtonType(UI.RewardView.ButtonType.Continue);
                    ShowView(rewardView);
                });
            });
        }

        /// <summary>
        /// Replaces the match result screen with the new-league window. The window is told whether
        /// a rating reward is waiting and whether the score change is zero or positive.
        /// </summary>
        private void OnNewLeague(int rankNum, int leagueNum)
        {
            var rating = lobbyNetwork.LocalProfile.ratingSystemInfo;
            var name = lobbyNetwork.LocalProfile.displayName;
            HideView(matchResultView);
            newLeagueWindow.Init(rankNum, leagueNum, name, rating.reward != null, rating.scoreDelta >= 0);
            ShowView(newLeagueWindow);
        }

        /// <summary>
        /// Fills the header with the current rank, league and score, cast to int so any fraction is
        /// dropped, and passes the same rating info to the rating window.
        /// </summary>
        private void OnRatingSystemInfoUpdated()
        {
            var ratingDetails = lobbyNetwork.LocalProfile.ratingSystemInfo.GetUserRatingDetails();
            var score = lobbyNetwork.LocalProfile.ratingSystemInfo.score;
            headView.Init(ratingDetails.currentRankNum, ratingDetails.currentLeagueNum, (int) score);
            ratingWindow.Init(lobbyNetwork.LocalProfile.ratingSystemInfo);
        }

        /// <summary>
        /// Does nothing until the profile has rating info, so the rating window is never shown
        /// empty.
        /// </summary>
        private void ShowRatingScreen()
        {
            if (lobbyNetwork.LocalProfile.ratingSystemInfo == null)
            {
                return;
            }

            character3d.Hide();
            HideAll(ratingWindow);
            matchMaking.PlayButtonEnabled = false;
            headView.SetStateBack();
            ShowView(ratingWindow);
        }

        /// <summary>
        /// Selects the news screen before opening the window, so the window opens on that theme.
        /// </summary>
        public void OpenNewsScreen(NewsScreenTheme theme)
        {
            newsWindow.SetScreen(theme);
            ShowNewsWindow();
        }

        private void ShowNewsWindow()
        {
            matchMaking.PlayButtonEnabled = false;
            HideAll(newsWindow);
            headView.SetStateBack();
            ShowView(newsWindow);
            character3d.Hide();
        }

        /// <summary>
        /// Handles links from news screens. NewSession reselects the current character and starts
        /// matchmaking. FastLoading starts matchmaking directly. Themes without a case do nothing.
        /// </summary>
        private void OnNewsWindowLink(NewsScreenTheme theme)
        {
            switch (theme)
            {
                case NewsScreenTheme.NewSession:
                    var curCharType = lobbyNetwork.LocalProfile.curCharacterType;
                    // OnSelectCharacterTypeClick returns at once if that character is already
                    // selected, so this matters only when another character is being viewed.
                    OnSelectCharacterTypeClick(curCharType);
                    character3d.Show();
                    matchMaking.Play();
                    break;
                case NewsScreenTheme.NewCharacters:
                    ShowSkillsView();
                    break;
                case NewsScreenTheme.RatingSystem:
                    ShowRatingScreen();
                    break;
                case NewsScreenTheme.FastLoading:
                    matchMaking.Play();
                    break;
            }
        }

        private void OnNewsScreenOpened(NewsScreenTheme theme)
        {
            newsManager.Refresh();
            buttonsGroup.SetMarker(UI.ButtonTheme.Messages, newsWindow.GetHasUnseenScreen());
            // The analytics id is the theme's enum value plus one, so a theme whose value is 0 is
            // reported as newsId 1.
            var analyticData = new AnalyticsData("uiNews")
                .AddParam("newsId", (int)theme + 1)
                .AddParam("newsName", theme.ToString());
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        private void ShowShopGold()
        {
            ShowShop("Gold");
        }

        /// <summary>
        /// Reports whether the news window has marked the given theme's screen as seen.
        /// </summary>
        public bool GetNewsScreenSeen(NewsScreenTheme theme)
        {
            return newsWindow.GetScreenSeen(theme);
        }

        public void OnRatingMapEnabled()
        {
            var analyticData = new AnalyticsData("uiRatingMap");
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }

        /// <summary>
        /// Logs which rank page the rating positions screen shows, using the rank's enum name.
        /// </summary>
        public void OnPositionsScreenEnabled(Rank rank)
        {
            var analyticData = new AnalyticsData("uiRatingPosition")
                .AddParam("page", rank.ToString());
            lobbyNetwork.SendAnalyticsEvent(analyticData);
        }
    }
}
