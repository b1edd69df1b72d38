namespace Client.Game
{
    /// <summary>
    /// A bot asked for in a balance test (MultiplayerGameManager.RequestTestBot takes it and does nothing yet).
    /// </summary>
    internal class BotTest
    {
    }
}
