/*
 * On first use of the class, the static constructor parses the JSON text asset Data/SkillSystem
 * with JsonUtility, numbers each skill by its array position and indexes it by Code, then copies
 * the upgrade price table into a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Network.Lobby.Skills
{
    /// <summary>
    /// Все скилы игры по коду сервера и таблица цен улучшения, из данных игры (Resources/Data/SkillSystem).
    /// </summary>
    public static class SkillSystem
    {
        [Serializable]
        class Data
        {
            public Skill[] skills;
            public SkillUpgradeInfo[] skillUpgradeInfo;
        }

        public static readonly Dictionary<string, Skill> skills = new Dictionary<string, Skill>();
        public static readonly List<SkillUpgradeInfo> skillUpgradeInfo = new List<SkillUpgradeInfo>();

        static SkillSystem()
        {
            var data = JsonUtility.FromJson<Data>(Resources.Load<TextAsset>("Data/SkillSystem").text);
            for (int i = 0; i < data.skills.Length; i++)
            {
                data.skills[i].id = i;
                // A duplicated Code keeps only the later skill in the dictionary.
                skills[data.skills[i].Code] = data.skills[i];
            }
            skillUpgradeInfo.AddRange(data.skillUpgradeInfo);
        }
    }
}
