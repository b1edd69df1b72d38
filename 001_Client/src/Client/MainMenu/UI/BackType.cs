/*
 * Two back kinds; CurCharacter and New are aliases holding the same values as Character and
 * NoCharacter.
 */
namespace Client.MainMenu.UI
{
    public enum BackType
    {
        Character,
        NoCharacter,
        CurCharacter = Character,
        New = NoCharacter,
    }
}
