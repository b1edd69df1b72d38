/*
 * Keeps a snapshot of the local avatar, its equipment hash and its inventory amounts.
 * CheckItemsChanged compares the current avatar against that snapshot and refreshes it whenever
 * something differs.
 */
using System.Collections.Generic;
using System.Linq;

namespace Client.Game.Helpers
{
    /// <summary>
    /// Tells whether the local avatar's inventory or equipment changed since the last check.
    /// </summary>
    internal class LocalAvatarItemsComparer
    {
        private readonly GameManager gameManager;
        private readonly Dictionary<int, int> inventory = new Dictionary<int, int>();
        private AvatarController avatar;
        private int itemHash;

        public LocalAvatarItemsComparer(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        public bool CheckItemsChanged()
        {
            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            // The first call, or a call after the local avatar is replaced, returns false and only
            // takes the snapshot; a null avatar returns false and keeps the old snapshot.
            var changed = localAvatar != null && localAvatar == avatar && (localAvatar.Equipment.itemHash != itemHash ||
                localAvatar.Inventory.Count != inventory.Count ||
                localAvatar.Inventory.Any(item => !inventory.TryGetValue(item.Key, out var amount) || amount != item.Value));
            if (localAvatar != null && (changed || localAvatar != avatar))
            {
                avatar = localAvatar;
                itemHash = localAvatar.Equipment.itemHash;
                inventory.Clear();
                foreach (var item in localAvatar.Inventory)
                    inventory.Add(item.Key, item.Value);
            }

            return changed;
        }
    }
}
