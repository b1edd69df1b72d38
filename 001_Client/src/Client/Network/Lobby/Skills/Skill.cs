using System;
using Client.Game;
using Client.Lobby;

namespace Client.Network.Lobby.Skills
{
    /// <summary>
    /// Скил: описание из данных игры и состояние у локального игрока.
    /// </summary>
    [Serializable]
    public class Skill
    {
        public string Name;
        public string Code;
        public SkillType type;
        public CharacterType characterType;

        [NonSerialized] public int level;
        [NonSerialized] public bool isEquipped;
        [NonSerialized] public int itemId = -1;
        [NonSerialized] public int nextLevelItemId = -1;
        [NonSerialized] public bool canUpgrade;
        [NonSerialized] internal int id;

        readonly MarkerItemsInfo possessionInfo = new MarkerItemsInfo(MarkerItemsInfo.Category.Skills);

        public void SetOwnerProfileId(string profileId)
        {
            possessionInfo.SetProfileId(profileId);
        }

        public IMarkerItemInfo GetPossessionInfo()
        {
            return possessionInfo.Load(id);
        }

        /// <summary>
        /// Сохраняет число карт: скил отмечен новым с первого получения карт до следующего сохранения.
        /// </summary>
        public void SavePossessionInfo(int cardsCount)
        {
            possessionInfo.Save(id, cardsCount, possessionInfo.Load(id).CurrentCount > 0);
        }
    }
}
