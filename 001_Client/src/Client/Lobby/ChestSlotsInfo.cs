/*
 * Keeps four chest slots and picks, among the filled ones, the slot that unlocks first or last.
 */
using UnityEngine;

namespace Client.Lobby
{
    public class ChestSlotsInfo
    {
        public ChestSlotInfo[] Slots { get; set; } = new ChestSlotInfo[maxSlotsCount];

        const int maxSlotsCount = 4;

        /// <summary>
        /// Starts from slot 0 even if it is empty, so when every slot is empty the empty slot 0
        /// comes back. On equal end times the lower slot wins. Results are struct copies.
        /// </summary>
        public ChestSlotInfo GetActive()
        {
            var active = Slots[0];

            for (int i = 1; i < Slots.Length; i++)
            {
                var current = Slots[i];
                if (!current.IsEmpty)
                {
                    if (active.IsEmpty || current.endTime < active.endTime)
                        active = current;
                }
            }

            return active;
        }

        /// <summary>
        /// Mirrors GetActive but keeps the latest endTime.
        /// </summary>
        public ChestSlotInfo GetLastOneInvolved()
        {
            var last = Slots[0];

            for (int i = 1; i < Slots.Length; i++)
            {
                var current = Slots[i];
                if (!current.IsEmpty)
                {
                    if (last.IsEmpty || current.endTime > last.endTime)
                        last = current;
                }
            }

            return last;
        }
    }
}
