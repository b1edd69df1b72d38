// Stand-in for the GameSparks Real-Time match server: the matches the backend's matchmaking made, played on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.RT;

namespace GameSparks.Server
{
    /// <summary>The Real-Time server at Host:Port (in-process); a peer is let in by the access token the backend issued.</summary>
    public static class MatchServer
    {
        public const string Host = "127.0.0.1";

        public static int Port = 7777;

        public static readonly List<Match> Matches = new List<Match>();

        internal static Match Connect(GameSparksRTUnity peer, string host, int port, string accessToken)
        {
            if (host != Host || port != Port) return null;
            var match = Matches.LastOrDefault(m => m.Participants.Any(p => p.AccessToken == accessToken));
            if (match != null) match.Join(peer, match.Participants.First(p => p.AccessToken == accessToken));
            return match;
        }
    }

    public class Participant
    {
        public string Id, DisplayName, AccessToken;
        public int PeerId, CharacterType;
    }

    public class Match
    {
        public readonly string Id;
        public readonly List<Participant> Participants = new List<Participant>();
        readonly Dictionary<int, GameSparksRTUnity> peers = new Dictionary<int, GameSparksRTUnity>();

        internal Match(string id)
        {
            Id = id;
        }

        internal Participant Add(string id, string displayName, int characterType)
        {
            var participant = new Participant
            {
                Id = id,
                DisplayName = displayName,
                CharacterType = characterType,
                PeerId = Participants.Count + 1,
                AccessToken = Guid.NewGuid().ToString("N"),
            };
            Participants.Add(participant);
            return participant;
        }

        /// <summary>The peer is ready; it hears of the other connected peers, and they hear of it.</summary>
        internal void Join(GameSparksRTUnity peer, Participant participant)
        {
            peers[participant.PeerId] = peer;
            peer.Ready(participant.PeerId);
            foreach (var pair in peers.Where(p => p.Key != participant.PeerId))
            {
                peer.PlayerConnected(pair.Key);
                pair.Value.PlayerConnected(participant.PeerId);
            }
        }

        internal void Leave(GameSparksRTUnity peer)
        {
            foreach (var id in peers.Where(p => p.Value == peer).Select(p => p.Key).ToList())
            {
                peers.Remove(id);
                foreach (var other in peers.Values) other.PlayerDisconnected(id);
            }
        }

        /// <summary>Every packet a peer sends comes here, dispatched by opcode. Targets: none = every peer, 0 = the server.</summary>
        internal void Receive(int sender, int opCode, RTData data, int[] targets)
        {
            switch (opCode)
            {
                case 100: // Ping -> Pong, same number
                    Send(sender, 101, 0, RTData.Get().SetInt(1, data.GetInt(1) ?? 0));
                    break;
            }
        }

        /// <summary>Delivers a packet to a connected peer on a later frame; the data becomes the receiver's.</summary>
        void Send(int peerId, int opCode, int sender, RTData data)
        {
            if (!peers.TryGetValue(peerId, out var peer)) return;
            peer.Deliver(new RTPacket { OpCode = opCode, Sender = sender, Data = data, PacketSize = data.Size });
        }
    }
}
