using System;

namespace Client.Network.Lobby.Skills
{
    /// <summary>
    /// Цена улучшения скила с уровня (индекс + 1).
    /// </summary>
    [Serializable]
    public struct SkillUpgradeInfo
    {
        public int cardsCost;
        public int silverCost;
    }
}
