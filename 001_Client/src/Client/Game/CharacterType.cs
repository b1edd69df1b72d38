/*
 * Avatar character kinds; a bot's kind is its id modulo 3.
 */
namespace Client.Game
{
    public enum CharacterType
    {
        SpecialForce,
        BigGuy,
        Scout,
        Bandit,
    }
}
