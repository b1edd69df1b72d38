/*
 * Inventory slot kinds. ItemsSpritesLoader takes PrimaryWeapon pictures from the weapons folder
 * and every other kind from consumables.
 */
namespace Client.Game.Items
{
    public enum SlotType
    {
        PrimaryWeapon,
        Consumables,
        PassiveConsumables,
        Drone,
        MeleeWeapon,
        Armor,
    }
}
