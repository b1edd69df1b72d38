namespace Client.Game.Zone
{
    internal enum ZoneState
    {
        /// <summary>
        /// No zone yet.
        /// </summary>
        None,
        /// <summary>
        /// The safe zone waits before shrinking to the next.
        /// </summary>
        BlueRedStatic,
        /// <summary>
        /// The safe zone shrinks to the next.
        /// </summary>
        BlueRedDynamic,
        /// <summary>
        /// The last zone: it stays.
        /// </summary>
        ZoneLimited,
    }
}
