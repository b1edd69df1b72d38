namespace Client.Network.Lobby
{
    /// <summary>
    /// Статус подключения к сети
    /// </summary>
    public enum LobbyNetworkStatus : byte
    {
        /// <summary>
        /// Zero value, so an unset status reads as Disconnected.
        /// </summary>
        Disconnected,
        Connected,
    }
}
