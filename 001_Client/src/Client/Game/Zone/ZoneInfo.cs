namespace Client.Game.Zone
{
    /// <summary>
    /// The safe zone now: it shrinks from prevZone to nextZone; curZone is where it is.
    /// </summary>
    internal struct ZoneInfo
    {
        public Zone prevZone;
        public Zone curZone;
        public Zone nextZone;
        public ZoneState state;
    }
}
