namespace Client.Game.Zone
{
    /// <summary>
    /// ZoneLimited: the zone does not shrink (no timer); BlueRedStatic: the next zone is shown and the zone waits;
    /// BlueRedDynamic: the zone shrinks towards the next one.
    /// </summary>
    enum ZoneState
    {
        ZoneLimited,
        BlueRedStatic,
        BlueRedDynamic,
    }
}
