// Stand-in for the game data the Real-Time match server is deployed with: the game's own Settings and items, read
// from the Resources the game ships (the buffs items give, which items are turrets, the vehicles' health).
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

namespace GameSparks.Server
{
    internal class ItemInfo
    {
        public int buff, buffTicks, effect;
        public float buffPeriod, buffAmount, buffMaxAmount;
    }

    internal static class MatchData
    {
        public const int TurretEffect = 4;

        static List<ItemInfo> items;
        static int vehicleHealth;

        /// <summary>The item with this id (its index in the game's item list), or null.</summary>
        public static ItemInfo Item(int id)
        {
            Load();
            return id >= 0 && id < items.Count ? items[id] : null;
        }

        public static int VehicleHealth
        {
            get
            {
                Load();
                return vehicleHealth;
            }
        }

        static void Load()
        {
            if (items != null) return;
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Resources.Root, "Settings.json")));
            vehicleHealth = (int)settings["vehicleSettings"]["maxHealth"];
            items = new List<ItemInfo>();
            foreach (var entry in settings["itemSettings"]["Items"].AsArray())
            {
                var item = JsonNode.Parse(File.ReadAllText(Path.Combine(Resources.Root, (string)entry["data"] + ".json")));
                items.Add(new ItemInfo
                {
                    buff = (int?)item["buff"] ?? 0,
                    buffTicks = (int?)item["buffTicks"] ?? 0,
                    effect = (int?)item["effect"] ?? 0,
                    buffPeriod = (float?)item["buffPeriod"] ?? 0,
                    buffAmount = (float?)item["buffAmount"] ?? 0,
                    buffMaxAmount = (float?)item["buffMaxAmount"] ?? 0,
                });
            }
        }
    }
}
