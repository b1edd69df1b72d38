using System.Collections.Generic;
using Client.Game.Items;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Chests on the ground (prefabs Prefabs/Chests/{rarity}), such as the one a dead player leaves with his
    /// weapons. The local avatar opens one by walking up to it; the weapons fly out as loot.
    /// </summary>
    internal class ChestManager
    {
        class Chest
        {
            public Transform transform;
            public int weapon1;
            public int weapon2;
            public bool opened;
        }

        const float OpenDistance = 1.5f;
        /// <summary>
        /// Loot instance ids of chests' weapons start here (the same on every client).
        /// </summary>
        const int FirstLootInstance = 40000;

        readonly GameManager gameManager;
        readonly Dictionary<int, Chest> chests = new Dictionary<int, Chest>();

        internal ChestManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// A known chest id is let be (a drop arrives three times).
        /// </summary>
        internal void AddChest(Rarity rarity, Vector3 position, int weapon1, int weapon2, int chestId)
        {
            if (chests.ContainsKey(chestId))
                return;
            var transform = Object.Instantiate(Resources.Load<Transform>("Prefabs/Chests/" + rarity), position, Quaternion.identity);
            chests[chestId] = new Chest { transform = transform, weapon1 = weapon1, weapon2 = weapon2 };
        }

        internal void OpenChest(int id)
        {
            if (!chests.TryGetValue(id, out var chest) || chest.opened)
                return;
            chest.opened = true;
            var position = chest.transform.position;
            Object.Destroy(chest.transform.gameObject);
            DropWeapon(FirstLootInstance + id * 2, chest.weapon1, position);
            DropWeapon(FirstLootInstance + id * 2 + 1, chest.weapon2, position);
        }

        void DropWeapon(int instanceId, int itemId, Vector3 position)
        {
            if (itemId < 0)
                return;
            gameManager.LootManager.SetItem(instanceId, itemId, position);
            gameManager.LootManager.ApplyParabolicTrajectory(instanceId);
        }

        internal void Update()
        {
            var avatar = gameManager.AvatarManager.LocalAvatar;
            if (avatar == null || avatar.CurrentState != AvatarController.State.Foot)
                return;
            foreach (var pair in chests)
            {
                if (pair.Value.opened || Utility.DistanceXZ(pair.Value.transform.position, avatar.character.transform.position) > OpenDistance)
                    continue;
                OpenChest(pair.Key);
                gameManager.RequestChestOpen(pair.Key);
                return;
            }
        }
    }
}
