namespace Client.Game.Zone
{
    /// <summary>
    /// The safe zone as it shrinks: from prevZone, now curZone, towards nextZone.
    /// </summary>
    struct ZoneInfo
    {
        public Zone prevZone;
        public Zone curZone;
        public Zone nextZone;
        public ZoneState state;
    }
}
