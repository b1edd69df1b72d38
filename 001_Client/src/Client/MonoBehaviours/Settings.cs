using System;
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

        static Settings instance;

        public static Settings Instance
        {
            get { return instance ? instance : instance = Resources.Load<Settings>("Settings"); }
        }

        public ItemSettings itemSettings;
    }
}
