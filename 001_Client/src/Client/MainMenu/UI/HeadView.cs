/*
 * Builds the main menu header from a prefab and keeps its silver and gold labels matched to the
 * lobby's local profile. The constructor finds each child and wires the buttons, with the return
 * button hidden at first. Update must be called repeatedly to refresh the currency text, and Init
 * sets the league icon and rating. SetStateMain and SetStateBack swap which of the settings and
 * return buttons is shown. Settings and rating clicks are passed on as events, while the currency
 * icons open the shop through the menu manager.
 */
using System;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    class HeadView : MenuView
    {
        readonly MainMenuManager mainMenuManager;
        readonly ITextMeshProUGUIAdapter silverText;
        readonly ITextMeshProUGUIAdapter goldText;
        readonly GameObject settingsButtonObject;
        readonly GameObject returnButtonObject;
        LeagueIcon leagueIcon;
        ITextMeshProUGUIAdapter ratingScoreLabel;
        /// <summary>
        /// Last currency values written to the labels. Both start at 0, which matches the "0" text
        /// set in the constructor, so Update rewrites a label only when the profile value differs
        /// from what is already shown.
        /// </summary>
        uint lastSilver;
        uint lastGold;

        public event System.Action OnSettingsClick;
        public event System.Action OnRatingButtonClick;

        public HeadView(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Head")
        {
            this.mainMenuManager = mainMenuManager;

            // get buttons
            Transform.FindChildComponent<Button>("Content/IconSettings").onClick.AddListener(OnSettingsButtonClick);

            silverText = Transform.Find<ITextMeshProUGUIAdapter>("Content/SilverText");
            goldText = Transform.Find<ITextMeshProUGUIAdapter>("Content/GoldText");

            silverText.Text = "0";
            goldText.Text = "0";

            settingsButtonObject = Transform.Find("Content/IconSettings").gameObject;

            Transform.Find<Button>("Content/IconGold").onClick.AddListener(() => { ShowShop("Gold"); });
            Transform.Find<Button>("Content/IconSilver").onClick.AddListener(() => { ShowShop("Silver"); });

            returnButtonObject = Transform.Find("Content/IconReturn").gameObject;
            returnButtonObject.GetComponent<Button>().onClick.AddListener(HideShop);
            // The return button starts hidden; SetStateBack is what shows it.
            returnButtonObject.SetActive(false);

            var leagueIconFill = Transform.FindChildComponent<DownloadableIcon>("Content/CurLeagueImgFill/Image");
            var leagueBgIconFill = Transform.FindChildComponent<DownloadableIcon>("Content/CurLeagueBgImgFill/Image");
            leagueIcon = new LeagueIcon(leagueIconFill, leagueBgIconFill);
            ratingScoreLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Content/RatingScoreText");
            Transform.FindChildComponent<Button>("Content/ButtonOpenRating").onClick.AddListener(() => { OnRatingButtonClick?.Invoke(); });
        }

        internal void Update()
        {
            var profile = mainMenuManager.lobbyNetwork.LocalProfile;
            if (profile.silver != lastSilver)
            {
                lastSilver = profile.silver;
                silverText.Text = lastSilver.ToString();
            }
            if (profile.gold != lastGold)
            {
                lastGold = profile.gold;
                goldText.Text = lastGold.ToString();
            }
        }

        public void Init(int playersRankNum, int playersLeagueNum, int score)
        {
            leagueIcon.LoadIcon(playersRankNum, playersLeagueNum, true);
            // Scores below 50 leave the label empty: a score of 49 shows nothing, and 50 shows
            // "50".
            ratingScoreLabel.Text = score < 50 ? string.Empty : score.ToString();
        }

        void OnSettingsButtonClick()
        {
            OnSettingsClick?.Invoke();
        }

        /// <summary>
        /// Opens the shop on the given tab, then reports a "ShowShop" analytics event through the
        /// lobby connection; the category is not put into the event.
        /// </summary>
        void ShowShop(string category)
        {
            mainMenuManager.ShowShop(category);
            Analytics.AnalyticsData data = new Analytics.AnalyticsData("ShowShop");
            mainMenuManager.lobbyNetwork.SendAnalyticsEvent(data);
        }

        internal void HideShop()
        {
            mainMenuManager.HideShop();
        }

        /// <summary>
        /// After either state call, exactly one of the settings and return buttons is active.
        /// </summary>
        internal void SetStateMain()
        {
            settingsButtonObject.SetActive(true);
            returnButtonObject.SetActive(false);
        }

        internal void SetStateBack()
        {
            settingsButtonObject.SetActive(false);
            returnButtonObject.SetActive(true);
        }
    }
}
