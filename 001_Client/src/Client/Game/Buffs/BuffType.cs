/*
 * None, the zero default, marks an item or blast giving no buff; the other values follow
 * declaration order.
 */
namespace Client.Game.Buffs
{
    public enum BuffType
    {
        None,
        Bleed,
        Injury,
        Stun,
        Shield,
        Invisibility,
        Berserk,
        Slow,
        Speed,
        Bloodthirst,
        DefenceMode,
        Burn,
        Drone,
        KneeStateRegen,
        FinishingAdrenaline,
    }
}
