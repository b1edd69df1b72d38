/*
 * Local buff kinds, with None as the zero default value.
 */
namespace Client.Game.Buffs
{
    public enum LocalBuffType
    {
        None,
        Withdraw,
        Coward,
        Ambush,
        Evolve,
    }
}
