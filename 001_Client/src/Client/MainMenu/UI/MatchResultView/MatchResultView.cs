/*
 * Shows the post-match reward window: stat values and silver amounts on four cards, a total, an
 * optional chest and the league bar. After Show, cards appear one every 0.5 s, then the chest and
 * the league bar's reveal, whose fill is started through PlayAnim from Update. While animations
 * run, either continue button skips everything to the end; once the league bar reports it has
 * finished, a click raises OnContinueClick. Init must be called before Show, and Update every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Client.MainMenu.UI;
using Client.UI;
using Client.Lobby;
using GameClient.UI.MainMenu;

namespace Client.MainMenu.UI.MatchResultView
{
    class MatchResultView : MenuView
    {
        ITextMeshProUGUIAdapter placeNumLabel;
        ITextMeshProUGUIAdapter killsNumLabel;
        ITextMeshProUGUIAdapter timeNumLabel;
        ITextMeshProUGUIAdapter damageNumLabel;

        ITextMeshProUGUIAdapter placeSilverLabel;
        ITextMeshProUGUIAdapter killsSilverLabel;
        ITextMeshProUGUIAdapter timeSilverLabel;
        ITextMeshProUGUIAdapter damageSilverLabel;

        ITextMeshProUGUIAdapter totalRewardLabel;

        GameObject chestObject;
        GameObject[] cardObjects;
        LeaguesBar leaguesBar;
        Button[] continueButtons;
        public event System.Action OnContinueClick;
        public event LeagueReceivedAction OnLeagueReceived;

        /// <summary>
        /// Delay before the first card appears and before the league bar first tries to animate.
        /// </summary>
        float startDelay = 0.5f;

        bool skip = false;
        bool animFinished = false;
        /// <summary>
        /// Pause after a league change before the bar resumes filling.
        /// </summary>
        const float leagueBarAnimDelay = 1;
        float leagueBarAnimStartTime;
        public MatchResultView(Transform parent)
            : base(parent, "Prefabs/UI/MainMenu/MatchRewardView")
        {
            placeNumLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/PlaceCard/Mask/ValueLabel");
            killsNumLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/KillsCard/Mask/ValueLabel");
            timeNumLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/TimeCard/Mask/ValueLabel");
            damageNumLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/DamageCard/Mask/ValueLabel");

            placeSilverLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/PlaceCard/Mask/SilverAmountLabel");
            killsSilverLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/KillsCard/Mask/SilverAmountLabel");
            timeSilverLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/TimeCard/Mask/SilverAmountLabel");
            damageSilverLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/DamageCard/Mask/SilverAmountLabel");

            totalRewardLabel = UiExtensions.FindChildComponent<ITextMeshProUGUIAdapter>(Transform, "WindowBg/Button/TotalSilverLabel");

            var windowBg = Transform.Find("WindowBg");
            chestObject = windowBg.Find("Chest").gameObject;
            // The first four children of WindowBg are taken as the stat cards, so their order in
            // the prefab sets the reveal order.
            cardObjects = new GameObject[4];
            for (int i = 0 ; i < cardObjects.Length; i++)
            {
                cardObjects[i] = windowBg.GetChild(i).gameObject;
            }

            leaguesBar = new LeaguesBar(Transform.Find("WindowBg/LeaguesBar"));

            continueButtons = new Button[2];
            continueButtons[0] = UiExtensions.FindChildComponent<Button>(Transform, "WindowBg/Button");
            continueButtons[1] = UiExtensions.FindChildComponent<Button>(Transform, "Back");
            foreach(var item in continueButtons)
            {
                item.onClick.AddListener(OnContinueClicked);
            }
            // Each league change pushes the next PlayAnim attempt 1 s ahead, so filling resumes 1
            // s after the new league is reported, then forwards the rank and league.
            leaguesBar.onLeagueReceived += (int rankNum, int leagueNum) =>
            {
                leagueBarAnimStartTime = Time.time + leagueBarAnimDelay;
                if (OnLeagueReceived != null)
                {
                    OnLeagueReceived(rankNum, leagueNum);
                }
            };
            // The main button, hidden in Init, reappears here, and from now on clicks continue
            // instead of skipping.
            leaguesBar.onAnimationFinished = () =>
            {
                foreach (var item in continueButtons)
                {
                    item.interactable = true;
                    item.gameObject.SetActive(true);
                }
                animFinished = true;
            };
        }

        public void Init(MatchResultInfo matchResultInfo, RatingSystemInfo ratingInfo, string playerName)
        {
            animFinished = false;
            skip = false;
            // Only the main button is hidden; the Back button is left as it is, so it can still
            // skip.
            continueButtons[0].gameObject.SetActive(false);
            placeNumLabel.Text = matchResultInfo.place.ToString();
            killsNumLabel.Text = matchResultInfo.killsCount.ToString();
            // Seconds are split into zero-padded minutes and seconds: 125.7 gives "02:05".
            timeNumLabel.Text = string.Format("{0:00}:{1:00}", (int)matchResultInfo.lifeTime / 60, (int)matchResultInfo.lifeTime % 60);
            damageNumLabel.Text = matchResultInfo.damage.ToString();
            InitCurrencyReward(matchResultInfo.reward.currencies);
            InitChestReward(matchResultInfo.chest);
            leaguesBar.Init(ratingInfo);
        }

        /// <summary>
        /// PlayAnim is attempted every frame once the start time has passed; its own guard ignores
        /// calls until the bar is revealed and idle.
        /// </summary>
        public void Update()
        {
            if (!IsVisible)
            {
                return;
            }
            leaguesBar.Update();
            if(Time.time > leagueBarAnimStartTime)
            {
                leaguesBar.PlayAnim();
            }
            UpdateEnableAnim();
        }
        
        public override void Show()
        {
            base.Show();
            // After a skip, showing again does not replay the reveal.
            if (skip)
            {
                return;
            }
            leagueBarAnimStartTime = startDelay + Time.time;
            PlayEnableAnim();
        }

        #region reward
        /// <summary>
        /// Every quantity, truncated to int, adds to the total; the comment field picks which card
        /// shows it, with all placement tiers going to the place card. A currency with any other
        /// comment counts in the total but appears on no card.
        /// </summary>
        void InitCurrencyReward(RewardInfo.VirtualGood[] currencies)
        {
            int total = 0;
            for (int i = 0; i < currencies.Length; i++)
            {
                RewardInfo.VirtualGood item = currencies[i];
                total += (int)item.quantity;

                ITextMeshProUGUIAdapter label = null;
                switch (item.comment)
                {
                    case "kills":
                        label = killsSilverLabel;
                        break;
                    case "lifeTime":
                        label = timeSilverLabel;
                        break;
                    case "damage":
                        label = damageSilverLabel;
                        break;
                    case "top100":
                    case "top50":
                    case "top15":
                    case "top3":
                    case "top2":
                    case "top1":
                        label = placeSilverLabel;
                        break;
                }

                if (label != null)
                {
                    label.Text = item.quantity.ToString();
                }
            }
            totalRewardLabel.Text = total.ToString();
        }

        bool enableChest = false;
        void InitChestReward(ChestInfo chest)
        {
            // The chest is shown only when its name is non-empty.
            enableChest = !string.IsNullOrEmpty(chest.name);
        }
        #endregion

        /// <summary>
        /// Both buttons share this handler.
        /// </summary>
        void OnContinueClicked()
        {
            if (!animFinished)
            {
                Skip();
                return;
            }
            if (OnContinueClick != null)
            {
                OnContinueClick();
            }
        }

        #region EnableAnim
        bool showAnimPlaying = false;
        const float animsDelay = 0.5f;
        float nextAnimTime;
        void PlayEnableAnim()
        {
            nextAnimTime = Time.time + startDelay;
            showAnimPlaying = true;
        }
        
        /// <summary>
        /// Reveals the next hidden card each time the delay passes; once all four are active it
        /// shows the chest, starts the league bar's reveal and stops.
        /// </summary>
        void UpdateEnableAnim()
        {
            if(!showAnimPlaying || Time.time < nextAnimTime)
            {
                return;
            }
            for (int i = 0; i < cardObjects.Length; i++)
            {
                if (!cardObjects[i].gameObject.activeSelf)
                {
                    cardObjects[i].gameObject.SetActive(true);
                    nextAnimTime = Time.time + animsDelay;
                    return;
                }
            }
            ProcessChestView();
            leaguesBar.Show();
            showAnimPlaying = false;
        }

        /// <summary>
        /// Finishes all reveals at once and jumps the league bar to its final state; the skip flag
        /// keeps a later Show from restarting the sequence.
        /// </summary>
        void Skip()
        {
            for (int i = 0; i < cardObjects.Length; i++)
            {
                cardObjects[i].gameObject.SetActive(true);
            }
            ProcessChestView();
            leaguesBar.Show();
            leaguesBar.Skip();
            showAnimPlaying = false;
            skip = true;
        }

        /// <summary>
        /// The activeSelf check keeps the chest from being activated twice.
        /// </summary>
        void ProcessChestView()
        {
            if (enableChest && !chestObject.activeSelf)
            {
                chestObject.SetActive(true);
                nextAnimTime = Time.time + animsDelay;
            }
        }
        #endregion
    }
}
