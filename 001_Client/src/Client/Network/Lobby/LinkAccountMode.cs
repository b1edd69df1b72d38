namespace Client.Network.Lobby
{
    /// <summary>
    /// Mode of link user account without auth
    /// </summary>
    public enum LinkAccountMode
    {
        /// <summary>
        /// don't replace other account
        /// </summary>
        DontReplaceOther,

        /// <summary>
        /// replace other account
        /// </summary>
        ReplaceOther,

        /// <summary>
        /// replace current account with other
        /// </summary>
        UseOther,
    }
}
