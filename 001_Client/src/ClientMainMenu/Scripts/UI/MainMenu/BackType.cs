namespace Client.MainMenu.UI
{
    public enum BackType
    {
        Character,
        NoCharacter,
    }
}
