/*
 * Draws the rating map: three league cards for the previous, current and next league, a progress
 * bar toward the next league's minimum points, and a tooltip that fades in beside a clicked card.
 * Init fills the cards and bar from the user's rating details. Update is called each frame by
 * RatingWindow.Update and fades the tooltip toward its target, while the Enabled setter hides it
 * at once. A card click sets the tooltip text, pivot and mouse position, then marks it enabled;
 * the info button marks it disabled.
 */
using System;
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    class RatingMap
    {
        private LeagueCard[] leagueCards;
        private Transform transform;
        private GameObject chestObject;

        private UnityEngine.UI.Scrollbar curProgressbar;
        private ITextMeshProUGUIAdapter progressLabel;

        private Tooltip tooltip;

        private GameObject hexEmpty, hexGreen, hexRed;
        /// <summary>
        /// This is the fade target for UpdateTooltip: true fades toward alpha 1, false toward 0.
        /// </summary>
        private bool tooltipEnabled = false;
        public RatingMap(Transform transform)
        {
            this.transform = transform;
            chestObject = transform.Find("Chest").gameObject;

            leagueCards = new LeagueCard[3];
            for (int i = 0; i < leagueCards.Length; i++)
            {
                leagueCards[i] = new LeagueCard(transform.Find("LeagueCard" + i));
                // A pivot x of -0.1 puts the anchor a tenth of the width left of the rect, so the
                // tooltip opens right of the cursor. The last card uses 1.1 to open it to the
                // left. A y of 1.1 hangs it below the cursor.
                Vector2 pivot = new Vector2
                {
                    x = i == 2 ? 1.1f : -0.1f,
                    y = 1.1f,
                };
                // A for-loop variable is shared by every closure, so the index is copied to keep
                // each click bound to its own card.
                int cardNum = i;
                leagueCards[i].onClick = (info) =>
                {
                    SetTooltipText(cardNum);
                    tooltip.Pivot = pivot;
                    tooltip.SetMousePosition();
                    tooltipEnabled = true;
                };
            }
            curProgressbar = transform.FindChildComponent<UnityEngine.UI.Scrollbar>("ScrollbarBgMid");
            progressLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ScrollbarBgMid/FillZone/Handle/ProgressText");

            tooltip = new Tooltip(transform.Find("TooltipBg"));

            var ratingInfoButton = transform.FindChildComponent<UnityEngine.UI.Button>("Button");
            ratingInfoButton.onClick.AddListener(() => { tooltipEnabled = false; });

            hexEmpty = this.transform.Find("ScrollbarBgMid/HexEmpty").gameObject;
            hexGreen = this.transform.Find("ScrollbarBgMid/HexGreen").gameObject;
            hexRed = this.transform.Find("ScrollbarBgMid/HexRed").gameObject;
        }

        public void Init(RatingSystemInfo info)
        {
            var details = info.GetUserRatingDetails();
            bool isMaxScore = details.IsMaxScore;
            // A negative current league skips the cards and progress entirely; only the chest and
            // hex markers below are updated.
            if (details.currentLeagueNum >= 0)
            {
                LeagueInfo leagueInfo;

                // The previous-league card shows unless the player is at rank 0, league 0. For
                // example, rank 0 league 2 and rank 1 league 0 show it, while rank 0 league 0
                // hides it.
                if (details.currentRankNum > 0 || details.currentRankNum == 0 && details.currentLeagueNum > 0)
                {
                    leagueCards[0].SetActive(true);
                    leagueInfo = info.GetLeagueInfo(details.prevRankNum, details.prevLeagueNum);
                    leagueCards[0].Init(details.prevRankNum, details.prevLeagueNum, leagueInfo);
                }
                else
                {
                    leagueCards[0].SetActive(false);
                }

                leagueInfo = info.GetLeagueInfo(details.currentRankNum, details.currentLeagueNum);
                leagueCards[1].Init(details.currentRankNum, details.currentLeagueNum, leagueInfo);
                // The current league's floor is kept here because leagueInfo is reassigned to the
                // next league below.
                int prevMinPoints = leagueInfo.minPoints;
                if (!isMaxScore)
                {
                    leagueCards[2].SetActive(true);
                    leagueInfo = info.GetLeagueInfo(details.nextRankNum, details.nextLeagueNum);
                    leagueCards[2].Init(details.nextRankNum, details.nextLeagueNum, leagueInfo);
                }
                else
                {
                    leagueCards[2].SetActive(false);
                }

                progressLabel.Text = ((int)info.score).ToString();
                // At max score, leagueInfo is still the current league, both floors match and the
                // bar is full. Otherwise the fraction runs from the current floor to the next one:
                // floors 100 and 200 with a score of 150 give 0.5. The label shows the score
                // truncated to an int.
                curProgressbar.size = leagueInfo.minPoints == prevMinPoints ? 1 : (float)(info.score - prevMinPoints) / (leagueInfo.minPoints - prevMinPoints);
            }

            chestObject.SetActive(false);

            // hexEmpty and hexRed switch on whether a previous league exists (prevLeagueNum of -1
            // means none). hexGreen shows whenever the score is not the maximum.
            hexEmpty.SetActive(details.prevLeagueNum == -1);
            hexRed.SetActive(!(details.prevLeagueNum == -1));
            hexGreen.SetActive(!isMaxScore);
        }

        public void Update()
        {
            if (!Enabled)
                return;
            UpdateTooltip();
        }

        public bool Enabled
        {
            get => transform.gameObject.activeSelf;
            set 
            {
                transform.gameObject.SetActive(value);
                // Showing and hiding both drop the tooltip to transparent immediately, with no
                // fade.
                tooltipEnabled = false;
                tooltip.Alpha = 0;
            }
        }

        private void SetTooltipText(int tooltipNum)
        {
            var info = leagueCards[tooltipNum].CurLeagueInfo;
            string canLoseText = info.canLose ? LocalizationManager.GetLocalizedValue("canLoseLeague") : LocalizationManager.GetLocalizedValue("canNotLoseLeague");
            string rewardText = string.Empty;
            // A null or empty reward list shows the default award text. Otherwise up to the first
            // 10 rewards are concatenated, each formatted from its place and points.
            if (info.matchRewards == null || info.matchRewards.Length == 0)
            {
                rewardText = LocalizationManager.GetLocalizedValue("leagueDefaultAward");
            }
            else
            {
                for (int i = 0; i < info.matchRewards.Length && i < 10; i++)
                {
                    var rewardInfo = info.matchRewards[i];
                    rewardText += LocalizationManager.GetFormat("leagueAwardPattern", rewardInfo.place.ToString(),
                                                                rewardInfo.points.ToString());
                }
            }

            // The penalty is shown as a magnitude, so -5 and 5 both display as 5. Zero leaves the
            // line empty.
            string penaltyText = info.notActivePlayerPenalty == 0 ? string.Empty : LocalizationManager.GetFormat("leaguePenalty", Math.Abs(info.notActivePlayerPenalty).ToString());

            var text = $"{canLoseText}\n\n{rewardText}\n{penaltyText}";
            // SetText also resizes the tooltip background to fit this text.
            tooltip.SetText(text);
        }

        private void UpdateTooltip()
        {
            if (tooltipEnabled)
            {
                // Each frame closes deltaTime × 5 of the remaining gap, an exponential ease; at 60
                // fps that is about 8% per frame. The fade-out branch keeps running until alpha is
                // exactly 0.
                tooltip.Alpha = Mathf.Lerp(tooltip.Alpha, 1, Time.deltaTime * 5f);
            }
            else if (tooltip.Alpha != 0)
            {
                tooltip.Alpha = Mathf.Lerp(tooltip.Alpha, 0, Time.deltaTime * 5f);
            }
        }

        /// <summary>
        /// One map card, showing a league's localized name, points range and icon. It reports
        /// clicks through onClick with the LeagueInfo stored by Init.
        /// </summary>
        class LeagueCard
        {
            private LeagueIcon icon;

            private ITextMeshProUGUIAdapter nameLabel;
            private ITextMeshProUGUIAdapter bordersLabel;
            private Transform transform;

            public System.Action<LeagueInfo> onClick;
            public LeagueInfo CurLeagueInfo { get; private set; }

            public LeagueCard(Transform transform)
            {
                this.transform = transform;

                var downloadableIcon = transform.FindChildComponent<DownloadableIcon>("IconBgImgFill/Image");
                var downloadableIconFill = transform.FindChildComponent<DownloadableIcon>("IconBgImgFill/IconImgFill/Image");
                icon = new LeagueIcon(downloadableIconFill, downloadableIcon);
                nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
                bordersLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BordersText");

                var button = transform.FindChildComponent<PressableButton>("Button");
                button.onClick.AddListener(() => { onClick(CurLeagueInfo); });
            }

            public void Init(int rankNum, int leagueNum, LeagueInfo info)
            {
                CurLeagueInfo = info;
                var rankName = LocalizationManager.GetLocalizedValue("Rank" + rankNum);
                // League numbers are zero-based, so league 0 displays as 1.
                nameLabel.Text = $"{rankName} {leagueNum + 1}";
                // A maxPoints of -1 marks an open-ended league. For example, min 1000 shows as
                // "1000+", while min 100 and max 199 show as "100 - 199".
                bordersLabel.Text = info.maxPoints == -1 ? info.minPoints + "+" : $"{info.minPoints} - {info.maxPoints}";
                icon.LoadIcon(rankNum, leagueNum);
            }

            public void SetActive(bool value)
            {
                transform.gameObject.SetActive(value);
            }
        }
    }

}
