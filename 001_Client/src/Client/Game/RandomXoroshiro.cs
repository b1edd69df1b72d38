namespace Client.Game
{
    /// <summary>
    /// Xoroshiro128+: the same sequence from the same seed on every client.
    /// </summary>
    internal static class RandomXoroshiro
    {
        public static void Seed(ref RNGState state, ulong seed)
        {
            // SplitMix64 spreads the seed over both words (never both zero).
            state.s0 = SplitMix(ref seed);
            state.s1 = SplitMix(ref seed);
        }

        static ulong Next(ref RNGState state)
        {
            ulong s0 = state.s0;
            ulong s1 = state.s1;
            ulong result = s0 + s1;
            s1 ^= s0;
            state.s0 = (s0 << 55 | s0 >> 9) ^ s1 ^ s1 << 14;
            state.s1 = s1 << 36 | s1 >> 28;
            return result;
        }

        /// <summary>
        /// In [0, 1).
        /// </summary>
        public static float NextFloat(ref RNGState state)
        {
            return (Next(ref state) >> 40) / (float)(1UL << 24);
        }

        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ z >> 30) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ z >> 27) * 0x94D049BB133111EBUL;
            return z ^ z >> 31;
        }
    }
}
