/*
 * Shows one chest slot over its 3D model: the localized name, the time left, and either a
 * free-open or a gold-open button, depending on the current cost. Init stores the slot and
 * refreshes the labels. Each Update recomputes the time and cost from that slot. Button clicks
 * raise events that carry the stored slot, so the events report null until Init has run.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Сундук над 3D-моделью: имя, время до открытия, открыть бесплатно или за золото.
    /// </summary>
    internal class ChestView : MenuView
    {
        private readonly ITextMeshProUGUIAdapter nameLabel;
        private readonly ITextMeshProUGUIAdapter timeLabel;
        private readonly ITextMeshProUGUIAdapter costLabel;
        private readonly GameObject buttons;
        private readonly Button freeButton;
        private readonly Button goldButton;
        /// <summary>
        /// Set by Init and read by Update and by both click handlers.
        /// </summary>
        private ChestSlotInfo slot;

        public event Action<ChestSlotInfo> OnOpenForFreeClick;
        public event Action<ChestSlotInfo> OnOpenForGoldClick;

        public ChestView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/ChestView")
        {
            nameLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
            timeLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Buttons/TimeText");
            costLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Buttons/OpenForGoldButton/CostText");
            buttons = Transform.Find("Buttons").gameObject;
            freeButton = Transform.FindChildComponent<Button>("Buttons/OpenFreeButton");
            goldButton = Transform.FindChildComponent<Button>("Buttons/OpenForGoldButton");
            freeButton.onClick.AddListener(() => OnOpenForFreeClick?.Invoke(slot));
            goldButton.onClick.AddListener(() => OnOpenForGoldClick?.Invoke(slot));
        }

        /// <summary>
        /// Write-only. True hides the whole Buttons group (time, cost and both buttons) and leaves
        /// only the name.
        /// </summary>
        public bool HeaderOnly
        {
            set { buttons.SetActive(!value); }
        }

        public void SetHeaderName(string chestName)
        {
            // The key is "chestName" followed by the chest's name, e.g. "chestNameGold" for a
            // chest named Gold.
            nameLabel.Text = LocalizationManager.GetLocalizedValue("chestName" + chestName);
        }

        public void Init(ChestSlotInfo slot, bool fromMatchResult)
        {
            this.slot = slot;
            SetHeaderName(slot.chest.name);
            Update();
        }

        public void Update()
        {
            // Does nothing while enabled is false, so a hidden view keeps its last text.
            if (!enabled)
                return;
            // A crackingTime of exactly -1 forces both the cost and the time left to 0, which
            // shows the free button. Any other value asks the slot for both.
            var cost = slot.chest.crackingTime == -1f ? 0 : slot.GetCrackingCost();
            timeLabel.Text = ChestsView.FormatTimeLeft(slot.chest.crackingTime == -1f ? 0 : slot.GetTimeLeft());
            costLabel.Text = cost.ToString();
            // Exactly one button is visible: the free one when the cost is 0, the gold one
            // otherwise.
            freeButton.gameObject.SetActive(cost == 0);
            goldButton.gameObject.SetActive(cost != 0);
        }
    }
}
