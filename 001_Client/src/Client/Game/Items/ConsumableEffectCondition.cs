/*
 * Conditions on a consumable's effect; None is the only value.
 */
namespace Client.Game.Items
{
    public enum ConsumableEffectCondition
    {
        None,
    }
}
