using System;
using Client.Game;
using Client.Game.Items;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Настройки игры, из данных игры (Resources/Settings).
    /// </summary>
    public class Settings : ScriptableObject
    {
        [Serializable]
        public class SpawnChanceSettings
        {
            public ItemData data;
        }

        [Serializable]
        public class ItemSettings
        {
            public SpawnChanceSettings[] Items;
        }

        [Serializable]
        public class CharacterSettings
        {
            public bool comingSoon;
            public ItemData passiveAbilities;
        }

        static Settings instance;

        public static Settings Instance
        {
            get { return instance ? instance : instance = Resources.Load<Settings>("Settings"); }
        }

        public ItemSettings itemSettings;
        /// <summary>
        /// Indexed by CharacterType.
        /// </summary>
        public CharacterSettings[] characterSettings;
        public float matchMakingTime;
        public int totalPlayerCount;

        public CharacterSettings GetCharacterSettings(CharacterType type)
        {
            return characterSettings[(int)type];
        }
    }
}
