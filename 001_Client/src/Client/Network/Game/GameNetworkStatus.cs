namespace Client.Network.Game
{
    /// <param name="Connecting">В процессе подключения</param>
    /// <param name="Connected">Подключен</param>
    public enum GameNetworkStatus : byte
    {
        /// <summary>
        /// Zero value, so a default GameNetworkStatus reads as Disconnected; the enum is stored in
        /// a byte.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
    }
}
