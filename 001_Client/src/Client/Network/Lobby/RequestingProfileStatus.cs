namespace Client.Network.Lobby
{
    /// <summary>
    /// Статус запроса лобби
    /// </summary>
    public enum RequestingProfileStatus : byte
    {
        /// <summary>
        /// запрос еще не отправлен.
        /// </summary>
        Inactive,
        /// <summary>
        /// запрос отправлен, но еще не завершен. 
        /// </summary>
        InProgress,
        /// <summary>
        /// авторизация не удалась.
        /// </summary>
        Failed,
        /// <summary>
        /// авторизация успешно выполнена.
        /// </summary>
        Success,
        /// <summary>
        /// These aliases share values with the states above, so Updated equals Success and a switch
        /// cannot tell them apart.
        /// </summary>
        Idle = Inactive,
        Error = Failed,
        Updated = Success,
    }
}
