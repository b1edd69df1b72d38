/*
 * Shows a weekly tournament result: the player's place out of the participant count and a
 * horizontal, scrollable row of reward elements. Each element is cloned from the first child of
 * the content, first one per currency with a nonzero quantity and then one per chest. Init clears
 * earlier clones, lays the row out at fixed spacing, sizes the content to fit and scrolls back to
 * the start. The button raises OnOpenChestsClick and is labelled goBack when there are no chests,
 * while Chests keeps the latest chest list for the owner.
 */
using System;
using Client.Lobby;
using Client.UI;
using GameClient.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
	internal class WeeklyEventRewardWindow : MenuView
	{
		public event Action OnOpenChestsClick;

		public ChestInfo[] Chests { get; private set; }

		private ITextMeshProUGUIAdapter positionLabel;
		private ITextMeshProUGUIAdapter buttonLabel;
		private RectTransform content;
		private ScrollRect scrollRect;
		/// <summary>
		/// Template element; it stays in the content, and every reward shown is a clone of it.
		/// </summary>
		private RewardElement rewardElementPrefab;
		private float elementWidth;

		const float spacing = 60;
		public WeeklyEventRewardWindow(Transform canvas)
			: base(canvas, "Prefabs/UI/MainMenu/WeeklyEventRewardWindow")
		{
			positionLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("PositionText");
			content = Transform.FindChildComponent<RectTransform>("ContentBg/ViewPort/Content");
			// The first child of the content is taken as the template, so the content must hold it
			// before construction.
			rewardElementPrefab = new RewardElement(content.GetChild(0));
			elementWidth = rewardElementPrefab.transform.sizeDelta.x;
			Transform.FindChildComponent<Button>("OpenChestsButton").onClick.AddListener(() => OnOpenChestsClick?.Invoke());
			buttonLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("OpenChestsButton/Text");
			scrollRect = Transform.FindChildComponent<ScrollRect>("ContentBg/ViewPort");
		}

		public void Init(int place, int participantsCount, TournamentRewardInfo reward)
		{
			Clear();
			positionLabel.Text = LocalizationManager.GetFormat("tournamentRewardPosition", place.ToString(), participantsCount.ToString());
			int index = 0;
			for (int i = 0; i < reward.reward.currencies.Length; i++)
			{
				// Currencies whose quantity is 0 after the cast to int get no element and use up
				// no index.
				if ((int)reward.reward.currencies[i].quantity == 0)
					continue;
				PlaceReward(index, (int)reward.reward.currencies[i].quantity, "UI/VGoods/" + reward.reward.currencies[i].name);
				index++;
			}

			Chests = reward.chests;

			if (Chests != null)
			{
				for (int i = 0; i < reward.chests.Length; i++)
				{
					PlaceReward(index, 1, "Sprites/LootBoxes/" + reward.chests[i].name);
					index++;
				}
			}
			buttonLabel.Text = Chests == null || Chests.Length == 0 ? LocalizationManager.GetLocalizedValue("goBack") : LocalizationManager.GetLocalizedValue("openChests");
			// For example, elementWidth 100 and spacing 60 with 3 rewards give 3 * 160 - 60 = 420,
			// which is the right edge of the last element.
			float width = index * (elementWidth + spacing) - spacing;
			content.sizeDelta = new Vector2(width, content.sizeDelta.y);
			scrollRect.horizontalNormalizedPosition = 0;
		}

		private void PlaceReward(int index, int count, string spritePath)
		{
			RewardElement element = rewardElementPrefab.Clone();
			element.transform.gameObject.SetActive(true);
			element.countLabel.Text = "x" + count.ToString();
			element.image.DownloadIcon(spritePath);
			// Centre of the element at this index; e.g. index 2 with width 100 and spacing 60
			// gives 50 + 320 = 370.
			float xPos = elementWidth * 0.5f + index * (elementWidth + spacing);
			element.transform.anchoredPosition = new Vector2(xPos, element.transform.anchoredPosition.y);
		}

		private void Clear()
		{
			// Destroy is deferred to the end of the frame, so childCount and the indices stay
			// stable during the loop.
			for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                if (child != rewardElementPrefab.transform)
				{
					UnityEngine.Object.Destroy(child.gameObject);
                }
            }
		}

		class RewardElement
		{
			public RectTransform transform;
			public ITextMeshProUGUIAdapter countLabel;
			public DownloadableIcon image;

			public RewardElement(Transform transform)
			{
				this.transform = (RectTransform)transform;
				countLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("CountText");
				image = transform.FindChildComponent<DownloadableIcon>("ImageFill/Image");
			}

			public RewardElement Clone()
			{
				// The copy is parented next to the original, inside the content, so the next Clear
				// removes it.
				return new RewardElement(UnityEngine.Object.Instantiate(transform, transform.parent, false));
			}
		}
	}
}
