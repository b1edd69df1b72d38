namespace Client.Network.Lobby
{
    /// <summary>
    /// Статус поиска матча
    /// </summary>
    public enum MatchMakingStatus : byte
    {
        /// <summary>
        /// Запрос поиска еще не был отправлен.
        /// </summary>
        Inactive,
        /// <summary>
        /// Запрос был отправлен, но поиск матча еще не закончен.
        /// </summary>
        InProgress,
        /// <summary>
        /// Поиск матча успешно завершен.
        /// </summary>
        MatchFound,
        /// <summary>
        /// Поиск матча завершен, но матч не был найден.
        /// </summary>
        MatchNotFound,
        /// <summary>
        /// Поиск матча не удался.
        /// </summary>
        Failed,
        /// <summary>
        /// These aliases share values with the states above. Idle and Inactive compare equal, and
        /// ToString may print either name.
        /// </summary>
        Idle = Inactive,
        MatchCanceled = Inactive,
        MatchingError = Failed,
        MatchTimedOut = MatchNotFound,
    }
}
