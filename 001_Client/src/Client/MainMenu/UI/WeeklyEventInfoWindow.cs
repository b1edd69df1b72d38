/*
 * Shows the weekly event panel: either the current event with the player's rank and a countdown,
 * or a reward screen for the last finished event. UpdateInfo chooses the screen by which event
 * info has a nonzero id and starts the countdown. Update must be called every frame to tick the
 * timer. The timer's change events refresh the label and raise OnEventTimerElapsed once the time
 * left is zero.
 */
using System;
using System.Linq;
using Client.Lobby;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    internal class WeeklyEventInfoWindow : MenuView
    {
        private ITextMeshProUGUIAdapter timeLeftLabel;
        private ITextMeshProUGUIAdapter getRewardButtonLabel;

        private GameObject eventInfoObj;
        private GameObject getRewardScreenObj;

        public event Action OnGetRewardButton;
        public event Action OnInfoButton;

        public event Action OnEventTimerElapsed;

        private Button getRewardButton;
        /// <summary>
        /// Index 0 is the rank on the current event screen, index 1 the rank on the reward screen.
        /// </summary>
        private ITextMeshProUGUIAdapter[] placeLabel = new ITextMeshProUGUIAdapter[2];

        private Timer timer = new Timer();

        public WeeklyEventInfoWindow(Transform parent) : base(parent, ResourcesInfo.weeklyEventInfoWindowPrefab)
        {
            eventInfoObj = Transform.Find("CurrentEventInfo").gameObject;
            getRewardScreenObj = Transform.Find("GetRewardScreen").gameObject;

            getRewardButton = Transform.FindChildComponent<Button>("GetRewardScreen/GetRewardButton");
            getRewardButton.onClick.AddListener(OnGetRewardButtonClick);
            
            placeLabel[0] = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("CurrentEventInfo/PlaceLabel");
            placeLabel[1] = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("GetRewardScreen/PlaceLabel");
            
            timeLeftLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("CurrentEventInfo/TimeLeftText");

            getRewardButtonLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("GetRewardScreen/GetRewardButton/ResultComment");

            var infoButton = Transform.FindChildComponent<Button>("CurrentEventInfo/RewardsButton");
            infoButton.onClick.AddListener(() => OnInfoButton?.Invoke());
            timer.OnTimeChanged += UpdateTimeLeftLabel;
            timer.OnTimeChanged += () =>
            {
                if (timer.GetTimeLeft() == TimeSpan.Zero)
                    OnEventTimerElapsed?.Invoke();
            };
        }

        public void Update()
        {
            timer.Update();
        }


        public void UpdateInfo(Network.Profile localPlayerProfile)
        {
            var curEventInfo = localPlayerProfile.curWeeklyEventInfo;
            var lastEventInfo = localPlayerProfile.lastWeeklyEventInfo;
            if (curEventInfo.id != 0)
            {
                // endTime is milliseconds since the Unix epoch; the resulting DateTime has
                // unspecified kind and goes to the timer as is.
                var endDate = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(localPlayerProfile.curWeeklyEventInfo.endTime);
                timer.Init(endDate);
                UpdateEventsInfo(localPlayerProfile);
            }
            else if (lastEventInfo.id != 0)
            {
                UpdateEventCompleted(lastEventInfo);
            }
            
            // With no current event the reward screen shows and its button is clickable; if both
            // ids are zero that screen shows with its labels unchanged.
            eventInfoObj.SetActive(curEventInfo.id != 0);
            getRewardScreenObj.SetActive(!eventInfoObj.activeSelf);
            getRewardButton.interactable = getRewardScreenObj.activeSelf;
            UpdateTimeLeftLabel();
        }

        private void UpdateEventsInfo(Network.Profile profile)
        {
            if (Transform == null)
                return;
            
            // First throws InvalidOperationException if the local profile id is not among the
            // participants.
            var thisPlayer = profile.curWeeklyEventInfo.participants.First(info => info.id == profile.id);
            
            placeLabel[0].Text = thisPlayer.rank.ToString();
        }
        
        private void UpdateTimeLeftLabel()
        {
            var left = timer.GetTimeLeft();
            // The two largest units are shown: 1 day 5 hours 30 minutes gives days 1 and hours 5,
            // 3 hours 20 minutes gives hours 3 and minutes 20, and below one hour minutes and
            // seconds are used.
            if (left.Days > 0)
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftDays", left.Days, left.Hours);
            else if(left.Hours>0)
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftHours", left.Hours, left.Minutes);
            else
                timeLeftLabel.Text = LocalizationManager.GetFormat("weTimeLeftMinuts", left.Minutes, left.Seconds);
        }

        private void UpdateEventCompleted(Network.Lobby.WeeklyEventInfo lastEventInfo)
        {
            var rewardIsSet = false;
            var place = lastEventInfo.participants.First(participant => participant.isLocalPlayer).rank;
            foreach (var rewardInfo in lastEventInfo.rewardsInfo)
            {
                // A reward counts as earned when any placeRequirement is at least the player's
                // rank: with requirements 1 and 5, rank 3 qualifies through 5 and rank 7 does not;
                // the reward text also needs lastEventInfo.reward to be true.
                if (rewardInfo.placeRequirement >= place)
                {
                    rewardIsSet = true;
                    break;
                }
            }
            getRewardButtonLabel.Text = rewardIsSet && lastEventInfo.reward
                ? LocalizationManager.GetLocalizedValue("getReward")
                : LocalizationManager.GetLocalizedValue("signUpNewTournament");
            placeLabel[1].Text = place.ToString();
        }

        private void OnGetRewardButtonClick()
        {
            // Disabled on click so repeated clicks raise OnGetRewardButton only once until
            // UpdateInfo enables it again.
            getRewardButton.interactable = false;
            OnGetRewardButton?.Invoke();
        }
    }
}
