namespace Client.Game
{
    /// <summary>
    /// The state of a RandomXoroshiro sequence.
    /// </summary>
    internal struct RNGState
    {
        public ulong s0;
        public ulong s1;
    }
}
