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
            /// <summary>
            /// The item this one is a variant of (a weapon's lowest rarity, a skill's first level); its own index if none.
            /// </summary>
            public int baseItem;
        }

        [Serializable]
        public class ItemSettings
        {
            public SpawnChanceSettings[] Items;

            public ItemData GetItem(int id)
            {
                return id >= 0 && id < Items.Length ? Items[id].data : null;
            }
        }

        [Serializable]
        public class CharacterSettings
        {
            public bool comingSoon;
            public ItemData passiveAbilities;
        }

        [Serializable]
        public class KneeStateSettings
        {
            /// <summary>
            /// Negative: the health below 0 at which a kneeling avatar dies.
            /// </summary>
            public int deathHealth;
            public int kneeStateMaxHealth;
        }

        [Serializable]
        public class VehicleSettings
        {
            public int maxHealth;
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
        public KneeStateSettings kneeStateSettings;
        public VehicleSettings vehicleSettings;
        public float matchMakingTime;
        public int totalPlayerCount;

        public CharacterSettings GetCharacterSettings(CharacterType type)
        {
            return characterSettings[(int)type];
        }
    }
}
