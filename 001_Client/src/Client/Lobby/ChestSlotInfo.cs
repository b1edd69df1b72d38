/*
 * Holds one chest slot: its chest and the UTC time it unlocks. It also works out the seconds
 * remaining and the price to open it early.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    public struct ChestSlotInfo
    {
        public int SlotNum { get; set; }
        public ChestInfo chest;
        public DateTime endTime;

        public bool IsEmpty
        {
            get
            {
                // A slot counts as empty when its chest has no name.
                return string.IsNullOrEmpty(chest.name);
            }
        }

        const float freeTime = 5 * 60f;

        public float GetTimeLeft()
        {
            // Compared with UtcNow, so endTime must be a UTC time.
            float timeLeft = (float)(endTime - DateTime.UtcNow).TotalSeconds;

            if (timeLeft < 0)
                return 0;

            return timeLeft;
        }

        /// <summary>
        /// The last five minutes are free, and the time is capped at the chest's full cracking
        /// time. Example: 1800 s left and crackingTime 3600 gives 30 min × 0.14 = 4.2, which rounds
        /// up to 5.
        /// </summary>
        public int GetCrackingCost()
        {
            float timeLeft = GetTimeLeft();

            if (timeLeft < freeTime)
            {
                timeLeft = 0f;
            }
            else if (timeLeft > chest.crackingTime)
            {
                timeLeft = chest.crackingTime;
            }

            return Mathf.CeilToInt(timeLeft / 60f * 0.14f);
        }
    }
}
