/*
 * Three passive ability kinds, numbered 0 to 2 in declaration order.
 */
namespace Client.Network.Lobby
{
    public enum PassiveAbilityType
    {
        MaxHP,
        MaxAP,
        StartArmor,
    }
}
