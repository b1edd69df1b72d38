namespace Client.Network.Game
{
    /// <summary>
    /// Содержит настройки для клиентской сети во время матча
    /// </summary>
    static class GameNetworkConfig
    {
        /// <summary>
        /// интервал отправки пакетов
        /// </summary>
        public const float PacketSendInterval = .05f;
    }
}
