/*
 * Keeps the player's skill card counts keyed by skill code. It decides whether a skill can be
 * upgraded from its cards and silver, using the SkillSystem.skillUpgradeInfo entry at the skill's
 * level minus one.
 */
using System.Collections.Generic;
using Client.Network.Lobby.Skills;

namespace Client.Lobby
{
    public class SkillsInventory
    {
        public Dictionary<string, int> virtualGoods = new Dictionary<string, int>();

        public void SetVirtualGoods(Dictionary<string, int> virtualGoods)
        {
            // Keeps the given dictionary itself, so later changes to it show here.
            this.virtualGoods = virtualGoods;
        }

        /// <summary>
        /// Returns -1 for a null skill and 0 for a code with no entry.
        /// </summary>
        public int GetCardsCount(Skill skill)
        {
            if (skill == null)
                return -1;

            virtualGoods.TryGetValue(skill.Code, out var count);
            return count;
        }

        public bool GetCanUpgrade(Skill skill, int silverAmount, out int silverCost, out int cardsCost)
        {
            if (skill == null)
            {
                silverCost = -1;
                cardsCost = -1;
                return false;
            }

            // Level 0 reports a cost of one card and no silver, but still returns false.
            if (skill.level == 0)
            {
                silverCost = 0;
                cardsCost = 1;
                return false;
            }

            // Example: a level 2 skill uses entry 1. Both its card cost and its silver cost must
            // be met.
            if (skill.level - 1 < SkillSystem.skillUpgradeInfo.Count)
            {
                int cardsNeeded = SkillSystem.skillUpgradeInfo[skill.level - 1].cardsCost;
                int silverNeeded = SkillSystem.skillUpgradeInfo[skill.level - 1].silverCost;
                silverCost = silverNeeded;
                cardsCost = cardsNeeded;

                return GetCardsCount(skill) >= cardsNeeded && silverAmount >= silverNeeded;
            }

            // Past the end of the table the costs are 0 and no upgrade is offered.
            silverCost = cardsCost = 0;
            return false;
        }
    }
}
