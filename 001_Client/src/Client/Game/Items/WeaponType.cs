/*
 * Four weapon kinds, numbered from zero: Machete, Shoot, AssaultRifle and Consumable.
 */
namespace Client.Game.Items
{
    public enum WeaponType
    {
        Machete,
        Shoot,
        AssaultRifle,
        Consumable,
    }
}
