/*
 * Drives the matchmaking wait screen frame by frame. Show only resets counters. The first Update
 * after MatchmakingDelay seconds lazily builds the prefab, plays the show animations and fills in
 * the local player's three skill slots. From then on, each Update counts the search timer down,
 * highlights the map label for MapButton.ZoneId and advances a randomized players-found counter on
 * a slider. The random steps continue until SetSuccessState sets finishState and writes the
 * counter as full. Hide plays the matching hide animations, building the prefab first if it was
 * never shown, and both Escape and the cancel button route to TryCancel.
 */
using Client;
using Client.MonoBehaviours;
using System;
using System.Linq;
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Client.Network.Lobby;

namespace Client.MainMenu.UI
{
	class MatchSearchingScreen : IMenuView
	{
		/// <summary>
		/// Supplies the canvas to build under and lobbyNetwork, which is read for the local
		/// profile's skills and the matchmaking status.
		/// </summary>
		private readonly MainMenuManager mainMenuManager;

		private Animation prepareLabelAnim;
		private Animation lookingForMatchLabelAnim;
		private ITextMeshProUGUIAdapter timeLabel;
		private Animation timerShowAnim;
		private Animation mapButtonAnim;
		private Animation sliderAnim;
		private Animation skillBgAnim;

		private Slider playersFoundSlider;
		private GameObject headerBgObject;
		private ITextMeshProUGUIAdapter playersFoundCounterText;

		private ITextMeshProUGUIAdapter timerLabel;
		private GameObject cancelButtonObject;

		/// <summary>
		/// Gates Show, Hide and Update; Show and Hide return early when already in the requested
		/// state, so repeated calls don't restart animations.
		/// </summary>
		private bool enabled;
		public bool Enabled => enabled;

		private MapButton mapButton;

		/// <summary>
		/// Seconds since the screen became visible, not since Show; it drives both the countdown
		/// and the player-count curve.
		/// </summary>
		private float searchTime;
		/// <summary>
		/// Last countdown value written to the labels, so the text is rebuilt only when the
		/// whole-second value changes.
		/// </summary>
		private int labelTime;
		/// <summary>
		/// Set by SetSuccessState; it stops the random counter steps so the full count written
		/// there is not overwritten.
		/// </summary>
		private bool finishState;

		/// <summary>
		/// Displayed players-found value; it never goes down while searching and is reset to zero
		/// on Hide.
		/// </summary>
		private int fakePlayersCount;
		/// <summary>
		/// Seconds until the next random counter step; after each step it is set to a random 0.2 to
		/// 1.4 seconds.
		/// </summary>
		private float nextFakeStepTimer = 1;
		/// <summary>
		/// Time since Show; the UI appears once it reaches MatchmakingDelay.
		/// </summary>
		private float showDelayTimer;
		private bool isShown;

		public const float MatchmakingDelay = 1;

		SkillImage skillImage1;
		SkillImage skillImage2;
		SkillImage skillImage3;
		GameObject emptySkillListTextObject;

		ITextMeshProUGUIAdapter[] mapLabelTexts;
		GameObject[] mapLabelMarkers;

		/// <summary>
		/// Starts at -1 so the first visible frame always refreshes the map highlights.
		/// </summary>
		int lastZoneId = -1;

		internal MatchSearchingScreen(MainMenuManager mainMenuManager)
		{
			this.mainMenuManager = mainMenuManager;
		}

		/// <summary>
		/// Only resets state; building the prefab and playing the show animations happen in Update
		/// once the delay passes.
		/// </summary>
		public void Show()
		{
			if (enabled) return;
			enabled = true;
			showDelayTimer = 0;
			labelTime = 0;
			searchTime = 0;
			isShown = false;
			finishState = false;
		}

		public void Hide()
		{
			if (!enabled) return;
			enabled = false;

			// The prefab is built lazily, so Hide can be the first call that needs the animation
			// references.
			if (prepareLabelAnim == null)
			{
				Instantiate();
			}

			prepareLabelAnim.Play("PrepareLabelHide");
			lookingForMatchLabelAnim.Play("LookingForMatchLabelHide");
			timerShowAnim.Play("TimerHide");
			mapButtonAnim.Play("MapButtonHide");
			sliderAnim.Play("MatchmakingProgressHide");
			skillBgAnim.Play("SkillBgHide");
			playersFoundCounterText.Enabled = false;
			fakePlayersCount = 0;
			cancelButtonObject.SetActive(false);
			isShown = false;
			headerBgObject.SetActive(false);
		}

		public void SetSuccessState()
		{
			int playerCnt = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
			finishState = true;
			// Passes the configured total as both the found count and the total.
			playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", playerCnt, playerCnt);
		}

		public void Update()
		{
			if (!enabled) return;

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				TryCancel();
			}

			showDelayTimer += Time.deltaTime;

			if (showDelayTimer >= MatchmakingDelay && !isShown)
			{
				if (prepareLabelAnim == null)
				{
					Instantiate();
				}

				prepareLabelAnim.Play("PrepareLabelShow");
				lookingForMatchLabelAnim.Play("LookingForMatchLabelShow");
				timerShowAnim.Play("TimerShow");
				mapButtonAnim.Play("MapButtonShow");
				sliderAnim.Play("MatchmakingProgressShow");
				skillBgAnim.Play("SkillBgShow");

				// Shows the empty-list text only when every skill slot is null; the three calls
				// below expect at least three slots.
				emptySkillListTextObject.SetActive(mainMenuManager.lobbyNetwork.LocalProfile.skillSet.skills.All(s => s == null));

				skillImage1.SetSkill(mainMenuManager.lobbyNetwork.LocalProfile.skillSet.skills[0], false);
				skillImage2.SetSkill(mainMenuManager.lobbyNetwork.LocalProfile.skillSet.skills[1], false);
				skillImage3.SetSkill(mainMenuManager.lobbyNetwork.LocalProfile.skillSet.skills[2], false);

				isShown = true;
			}

			// Nothing below runs during the delay, so the timers, labels and counter stay
			// untouched until the UI is shown.
			if (!isShown) return;

			headerBgObject.SetActive(true);

			searchTime += Time.deltaTime;

			nextFakeStepTimer -= Time.deltaTime;

			cancelButtonObject.SetActive(true);

			// Whole seconds left; e.g. matchMakingTime 30 and searchTime 12.7 give 30 - 12 = 18.
			// The value goes negative once the time is exceeded.
			int newLabelValue = (int)Client.MonoBehaviours.Settings.Instance.matchMakingTime - (int)searchTime;
			if (labelTime != newLabelValue)
			{
				labelTime = newLabelValue;
				// Values down to -1 show the countdown label clamped at 00, so both 0 and -1
				// display 00.
				if (labelTime > -2)
				{
					int label = labelTime;
					if (label < 0)
						label = 0;

					timerLabel.Text = LocalizationManager.GetFormat("matchmakingTimerCounter", 0.ToString("D2"), label.ToString("D2"));
					timeLabel.Text = LocalizationManager.GetLocalizedValue("matchmakingTimerLabel");
				}
				else
				{
					// Past the countdown the counter switches to the connection label and counts
					// up from 00: labelTime -2 shows 00 and -5 shows 03.
					int label = -labelTime;
					label -= 2;
					timerLabel.Text = LocalizationManager.GetFormat("matchmakingTimerCounter", 0.ToString("D2"), label.ToString("D2"));
					timeLabel.Text = LocalizationManager.GetLocalizedValue("matchmakingConnectionLabel");
				}
			}

			if (lastZoneId != MapButton.ZoneId)
			{
				lastZoneId = MapButton.ZoneId;

				for (int i = 0; i < mapLabelTexts.Length; i++)
				{
					// ZoneId is 1-based while label indices are 0-based, so zone 1 lights label 0;
					// a zone outside 1..count leaves every label grey with no marker.
					mapLabelTexts[i].Color = (i == (lastZoneId-1)) ? Color.white : new Color(0.75f, 0.75f, 0.75f, 1);
					mapLabelMarkers[i].SetActive(i == (lastZoneId - 1));
				}
			}

			if (!finishState && nextFakeStepTimer < 0)
			{
				int realPlayersCount = 0;
				int totalPlayerCount = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;

				// Applies the ease-out curve 1-(1-t)^2 to search progress; at half the matchmaking
				// time t becomes 0.75, so with 10 total players the target is 7.
				float t = Mathf.Clamp01(searchTime / Client.MonoBehaviours.Settings.Instance.matchMakingTime);
				t = (-(1f-t)*(1f-t))+1f;

				realPlayersCount = (int)(t * totalPlayerCount);

				// Room left below the curve target; it is zero once the displayed count has caught
				// up.
				int maxPlayersCountToIncrement = Mathf.Max(0, realPlayersCount - fakePlayersCount);
				// Random.Range with ints excludes the upper bound, so with room 4 the step is
				// drawn from -2 to 5, and Max keeps the count from dropping; with room 0 the step
				// is 0 or 1.
				int newPlayersCount = Mathf.Max(fakePlayersCount, fakePlayersCount + UnityEngine.Random.Range(-maxPlayersCountToIncrement/2, maxPlayersCountToIncrement + 2));
				// Capped at total minus one, so the full count only appears through
				// SetSuccessState.
				newPlayersCount = Mathf.Clamp(newPlayersCount, 1, totalPlayerCount-1);

				playersFoundCounterText.Text = LocalizationManager.GetFormat("matchmakingPlayersCounter", newPlayersCount, totalPlayerCount);
				playersFoundCounterText.Enabled = true;
				fakePlayersCount = newPlayersCount;
				playersFoundSlider.value = fakePlayersCount;
				nextFakeStepTimer = UnityEngine.Random.Range(0.2f, 1.4f);
			}
		}

		/// <summary>
		/// Cancels the DeathMatch queue only while matchmaking is in progress; otherwise a key
		/// press or click does nothing.
		/// </summary>
		private void TryCancel()
		{
			if (mainMenuManager.lobbyNetwork.MatchMakingStatus == MatchMakingStatus.InProgress)
			{
				mainMenuManager.lobbyNetwork.CancelMatchMaking("DeathMatch");
			}
		}

		/// <summary>
		/// Loads the MatchSearching prefab under the menu canvas, keeping its local layout, and
		/// caches by path every child the other methods touch.
		/// </summary>
		private void Instantiate()
		{
			var loadedTransform = Resources.Load<Transform>("Prefabs/UI/MainMenu/MatchSearching");
			var matchSearchingScreen = UnityEngine.Object.Instantiate(loadedTransform, mainMenuManager.canvasTransform, false);

			prepareLabelAnim = matchSearchingScreen.FindChildComponent<Animation>("PrepareLabel");
			lookingForMatchLabelAnim = matchSearchingScreen.FindChildComponent<Animation>("LookingForMatchLabel");
			timeLabel = matchSearchingScreen.FindChildComponent<ITextMeshProUGUIAdapter>("Timer/TimeLabel");
			timerShowAnim = matchSearchingScreen.FindChildComponent<Animation>("Timer");
			mapButton = matchSearchingScreen.FindChildComponent<MapButton>("MapButton");
			mapButtonAnim = matchSearchingScreen.FindChildComponent<Animation>("MapButton");

			timerLabel = matchSearchingScreen.FindChildComponent<ITextMeshProUGUIAdapter>("Timer/TimeCounter");
			timerLabel.Text = "";

			playersFoundCounterText = matchSearchingScreen.FindChildComponent<ITextMeshProUGUIAdapter>("Slider/PlayersFoundCounter");

			cancelButtonObject = matchSearchingScreen.Find("CancelButton").gameObject;
			cancelButtonObject.GetComponent<Button>().onClick.AddListener(TryCancel);

			headerBgObject = matchSearchingScreen.Find("Background").gameObject;

			sliderAnim = matchSearchingScreen.FindChildComponent<Animation>("Slider");
			skillBgAnim = matchSearchingScreen.FindChildComponent<Animation>("SkillBg");

			playersFoundSlider = matchSearchingScreen.FindChildComponent<Slider>("Slider");
			// The slider runs from 0 to the configured total, so fakePlayersCount can be assigned
			// to it directly.
			playersFoundSlider.maxValue = Client.MonoBehaviours.Settings.Instance.totalPlayerCount;
			playersFoundSlider.value = 0;

			matchSearchingScreen.FindChildComponent<ITextMeshProUGUIAdapter>("Slider/PlayersFoundText");

			skillImage1 = matchSearchingScreen.FindChildComponent<SkillImage>("SkillBg/AbilityImage1");
			skillImage2 = matchSearchingScreen.FindChildComponent<SkillImage>("SkillBg/AbilityImage2");
			skillImage3 = matchSearchingScreen.FindChildComponent<SkillImage>("SkillBg/AbilityImage3");

			emptySkillListTextObject = matchSearchingScreen.Find("SkillBg/EmptySkillList").gameObject;

			// Labels and markers are paired by child index, so the marker parent needs at least as
			// many children as the label parent.
			Transform labelsParent = matchSearchingScreen.Find("MapButton/Labels");
			Transform markersParent = matchSearchingScreen.Find("MapButton/Markers");
			int labelCnt = labelsParent.childCount;
			mapLabelTexts = new ITextMeshProUGUIAdapter[labelCnt];
			mapLabelMarkers = new GameObject[labelCnt];

			for (int i = 0; i < labelCnt; i++)
			{
				mapLabelTexts[i] = labelsParent.GetChild(i).GetComponent<ITextMeshProUGUIAdapter>();
				mapLabelMarkers[i] = markersParent.GetChild(i).gameObject;
			}
		}
	}
}
