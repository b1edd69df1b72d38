/*
 * Fills four chest slots from the prefab. Init stores the slot data, Update rewrites each slot's
 * name and time left, and a click raises OnSlotClick with the slot's index. The time text changes
 * only when Update runs again.
 */
using System;
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Слоты сундуков главного экрана: имя сундука и время до открытия; нажатие сообщает номер слота.
    /// </summary>
    internal class ChestsView : MenuView
    {
        private const int slotsCount = 4;
        private readonly ITextMeshProUGUIAdapter[] nameLabels = new ITextMeshProUGUIAdapter[slotsCount];
        private readonly ITextMeshProUGUIAdapter[] timeLabels = new ITextMeshProUGUIAdapter[slotsCount];
        private ChestSlotInfo[] slots = new ChestSlotInfo[0];

        public event Action<int> OnSlotClick;

        public ChestsView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/ChestSlots")
        {
            for (int i = 0; i < slotsCount; i++)
            {
                // Copy of i so each click handler keeps its own slot index; capturing i itself
                // would give every handler 4, its value after the loop.
                var slotNum = i;
                var slot = Transform.Find("Slot" + i);
                slot.GetComponent<Button>().onClick.AddListener(() => OnSlotClick?.Invoke(slotNum));
                nameLabels[i] = slot.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
                timeLabels[i] = slot.FindChildComponent<ITextMeshProUGUIAdapter>("TimeText");
            }
        }

        public void Init(ChestSlotInfo[] slots)
        {
            this.slots = slots;
            Update();
        }

        public void Update()
        {
            for (int i = 0; i < slotsCount; i++)
            {
                // Slots past the array's end count as empty, so a short or empty array still fills
                // all four labels; entries past the fourth are not shown.
                var empty = i >= slots.Length || slots[i].IsEmpty;
                nameLabels[i].Text = empty ? LocalizationManager.GetLocalizedValue("chestSlotEmpty") : LocalizationManager.GetLocalizedValue("chestName" + slots[i].chest.name);
                timeLabels[i].Text = empty ? "" : FormatTimeLeft(slots[i].GetTimeLeft());
            }
        }

        internal static string FormatTimeLeft(float seconds)
        {
            if (seconds <= 0)
                return LocalizationManager.GetLocalizedValue("chestReady");
            // Rounds up to whole seconds. 3725.2 becomes 3726 s and uses the hours format with 1
            // and 2. 125.5 becomes 126 s and uses the minutes format with 2 and 6.
            var left = TimeSpan.FromSeconds(Mathf.CeilToInt(seconds));
            return left.TotalHours >= 1 ? LocalizationManager.GetFormat("chestTimeHours", (int)left.TotalHours, left.Minutes) : LocalizationManager.GetFormat("chestTimeMinutes", left.Minutes, left.Seconds);
        }
    }
}
