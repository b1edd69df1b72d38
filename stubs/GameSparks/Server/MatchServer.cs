// Stand-in for the GameSparks Real-Time match server: the matches the backend's matchmaking made, played on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.RT;
using UnityEngine;

namespace GameSparks.Server
{
    /// <summary>The Real-Time server at Host:Port (in-process); a peer is let in by the access token the backend issued.</summary>
    public static class MatchServer
    {
        public const string Host = "127.0.0.1";

        public static int Port = 7777;

        public static readonly List<Match> Matches = new List<Match>();

        /// <summary>Off: the connection is down; packets to and from the server are lost.</summary>
        public static bool Reachable = true;

        /// <summary>Bots each peer of a match simulates.</summary>
        public static int BotsPerPeer = 3;

        /// <summary>The safe zone's centre at each stage, in the server's coordinates (x and z from the map's corner).</summary>
        public static Vector2[] ZoneCenters = DefaultZoneCenters;

        static Vector2[] DefaultZoneCenters
        {
            get { return new[] { new Vector2(0, 0), new Vector2(100, 0), new Vector2(200, 100), new Vector2(300, 300) }; }
        }

        internal static void Reset()
        {
            Matches.Clear();
            Reachable = true;
            BotsPerPeer = 3;
            ZoneCenters = DefaultZoneCenters;
        }

        internal static Match Connect(GameSparksRTUnity peer, string host, int port, string accessToken)
        {
            if (host != Host || port != Port || !Reachable) return null;
            var match = Matches.LastOrDefault(m => m.Participants.Any(p => p.AccessToken == accessToken));
            if (match != null) match.Join(peer, match.Participants.First(p => p.AccessToken == accessToken));
            return match;
        }
    }

    /// <summary>A player placed in a match, and how they fare in it.</summary>
    public class Participant
    {
        public string Id, DisplayName, AccessToken;
        public int PeerId, CharacterType;

        internal bool joined, ended;
        internal int health, maxHealth, armor, kills, damage, botLives, botDeaths, vehicleId, killerWeapon;
        internal float spawnTime = -1;
        internal Vector3? position;
        internal Vector3 impulse;
        internal readonly Dictionary<int, Buff> buffs = new Dictionary<int, Buff>();
        /// <summary>The serverPacketNumbers of the secure packets taken (each comes three times).</summary>
        internal readonly HashSet<int> numbers = new HashSet<int>();

        internal bool Alive
        {
            get { return joined && health > 0; }
        }
    }

    internal class Buff
    {
        public int ticks, caster, weapon;
        public float period, amount, nextTick;
    }
}
