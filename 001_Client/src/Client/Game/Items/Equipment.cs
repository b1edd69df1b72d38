using Client.Game.Attributes;
using Client.MonoBehaviours;

namespace Client.Game.Items
{
    /// <summary>
    /// The avatar's equipped items, one a slot; -1 is an empty slot.
    /// </summary>
    internal class Equipment
    {
        readonly int[] items = { -1, -1, -1, -1 };

        /// <summary>
        /// Byte (slot - 1) holds the slot's item + 1 (0 = empty).
        /// </summary>
        public int itemHash
        {
            get
            {
                int hash = 0;
                for (int i = 0; i < items.Length; i++)
                    hash |= (items[i] + 1 & 0xFF) << 8 * i;
                return hash;
            }
        }

        public void EquipFromHash(int hash)
        {
            for (int i = 0; i < items.Length; i++)
                items[i] = (hash >> 8 * i & 0xFF) - 1;
        }

        public int PeekItem(EquipmentSlotType slot)
        {
            return slot == EquipmentSlotType.None ? -1 : items[(int)slot - 1];
        }

        /// <summary>
        /// Slot None: the slot the item's data names.
        /// </summary>
        public void EquipItem(int itemId, EquipmentSlotType slot)
        {
            if (slot == EquipmentSlotType.None)
            {
                switch (Settings.Instance.itemSettings.Items[itemId].data.slot)
                {
                    case SlotType.MeleeWeapon:
                        slot = EquipmentSlotType.MeleeWeapon;
                        break;
                    case SlotType.Drone:
                        slot = EquipmentSlotType.Drone;
                        break;
                    default:
                        slot = EquipmentSlotType.PrimaryWeapon;
                        break;
                }
            }
            items[(int)slot - 1] = itemId;
        }

        public void UnequipItem(EquipmentSlotType slot)
        {
            items[(int)slot - 1] = -1;
        }

        /// <summary>
        /// The weapon in hand: the primary one, or the melee one for a melee hit or when there is no primary.
        /// </summary>
        public void AddModifiers(AttributesContainer attributes, bool isMeleeHit)
        {
            int weapon = PeekItem(EquipmentSlotType.PrimaryWeapon);
            if (isMeleeHit || weapon < 0)
                weapon = PeekItem(EquipmentSlotType.MeleeWeapon);
            if (weapon >= 0)
                attributes.AddModifiers(Settings.Instance.itemSettings.Items[weapon].data);
        }
    }
}
