using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The match's seeded random: from the same match id, the same numbers on every client (the loot's places).
    /// </summary>
    internal class GameRandom
    {
        RNGState state;
        ulong seed;

        internal GameRandom()
        {
            RandomXoroshiro.Seed(ref state, seed);
        }

        internal void SetSeed(string matchId)
        {
            // FNV-1a: string.GetHashCode differs between processes.
            seed = 14695981039346656037UL;
            foreach (char c in matchId)
                seed = (seed ^ c) * 1099511628211UL;
            RandomXoroshiro.Seed(ref state, seed);
        }

        internal ulong GetSeed()
        {
            return seed;
        }

        /// <summary>
        /// In [0, 1).
        /// </summary>
        internal float NextFloat()
        {
            return RandomXoroshiro.NextFloat(ref state);
        }

        /// <summary>
        /// In [min, max).
        /// </summary>
        internal int NextInt(int min, int max)
        {
            return Mathf.Min(min + (int)(NextFloat() * (max - min)), max - 1);
        }
    }
}
