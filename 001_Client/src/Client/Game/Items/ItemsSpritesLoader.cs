using UnityEngine;

namespace Client.Game.Items
{
    static class ItemsSpritesLoader
    {
        /// <summary>
        /// An item's picture by its base name: weapons from Sprites/Items/Weapons, the rest from Sprites/Items/Consumables.
        /// </summary>
        public static Sprite DownloadSprite(string baseName, SlotType slot)
        {
            return Resources.Load<Sprite>("Sprites/Items/" + (slot == SlotType.PrimaryWeapon ? "Weapons/" : "Consumables/") + baseName);
        }
    }
}
