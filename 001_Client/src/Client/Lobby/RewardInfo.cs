/*
 * Serializable reward: a reason string plus lists of currencies and other virtual goods, each with
 * a name, quantity and comment.
 */
using System;
using UnityEngine;

namespace Client.Lobby
{
    [Serializable]
    public class RewardInfo
    {
        [Serializable]
        public struct VirtualGood
        {
            public string name;
            public float quantity;
            public string comment;
        }

        public string reason;

        public VirtualGood[] currencies;
        public VirtualGood[] VGoods;

        /// <summary>
        /// Because VirtualGood is a struct, the copied arrays hold copies of their entries, so
        /// editing the clone's arrays leaves the source unchanged. Null arrays stay null.
        /// </summary>
        public RewardInfo Clone()
        {
            RewardInfo rewardInfo = new RewardInfo()
            {
                reason = reason
            };

            if (currencies != null)
            {
                rewardInfo.currencies = (VirtualGood[])currencies.Clone();
            }

            if (VGoods != null)
            {
                rewardInfo.VGoods = (VirtualGood[])VGoods.Clone();
            }

            return rewardInfo;
        }
    }
}
