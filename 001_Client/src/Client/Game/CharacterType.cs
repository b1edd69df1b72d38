namespace Client.Game
{
    public enum CharacterType
    {
        Bandit,
        BigGuy,
        Scout,
        SpecialForce,
    }
}
