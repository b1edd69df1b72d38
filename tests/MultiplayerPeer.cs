/*
 * Runs a second match participant inside the test process. Join builds a GameObject holding this
 * component and its own GameSparksRTUnity, connects with that participant's access token, and
 * hands itself to a MultiplayerGameManager as its network. Each frame, LateUpdate feeds the
 * manager one queued loading step, and once loading is done it calls the manager's Update and
 * LateUpdate. Traffic in both directions goes through the nested Packet, which writes and reads
 * RTData fields at consecutive indices starting at 1. Incoming packets are routed by opcode to the
 * one handler set for each PacketKind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Analytics;
using Client.Game;
using Client.Network;
using Client.Network.Game;
using GameSparks.RT;
using GameSparks.Server;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A second player of the match: its own GameSparksRTUnity behind a plain IGameNetwork, playing the match with a
    /// MultiplayerGameManager of its own (its input left to the test; its canvas renamed "SecondPlayerCanvas").
    /// </summary>
    internal class MultiplayerPeer : MonoBehaviour, IGameNetwork
    {
        readonly Dictionary<PacketKind, Action<IIncomingPacket>> handlers = new Dictionary<PacketKind, Action<IIncomingPacket>>();
        GameSparksRTUnity rt;
        MatchInfo matchInfo;

        internal MultiplayerGameManager game;

        internal AvatarController Local
        {
            get { return game.AvatarManager.LocalAvatar; }
        }

        internal static MultiplayerPeer Join(Match match, int peerId)
        {
            var go = new GameObject("SecondPlayer");
            var peer = go.AddComponent<MultiplayerPeer>();
            peer.rt = go.AddComponent<GameSparksRTUnity>();
            // Every participant becomes a PlayerInfo, with the character type cast from the
            // participant's int.
            peer.MatchPlayers = match.Participants.Select(p => new PlayerInfo { peerId = p.PeerId, name = p.DisplayName, characterType = (CharacterType)p.CharacterType }).ToArray();
            // First throws if no participant has the given peer id; the token used is that
            // participant's own.
            peer.matchInfo = new MatchInfo(match.Id, MatchServer.Host, MatchServer.Port, match.Participants.First(p => p.PeerId == peerId).AccessToken);
            peer.Connect(peer.matchInfo);
            // The manager is built after Connect, so the network is already Connecting when it
            // starts; disableInputManager keeps the manager's own input out of the way and leaves
            // the avatar to the test.
            peer.game = new MultiplayerGameManager(peer, peer.matchInfo) { disableInputManager = true };
            return peer;
        }

        void LateUpdate()
        {
            // While loading steps remain, one runs per frame and the match's own Update is
            // skipped.
            if (game.LoadingSteps.Count > 0)
            {
                game.LoadingSteps.Dequeue()(game);
                // The HUD is renamed on every loading frame once it exists, so the
                // GameCanvas(Clone) paths the tests read stay the first player's.
                if (game.HUD != null)
                    game.HUD.canvas.name = "SecondPlayerCanvas";
                return;
            }
            game.Update();
            game.LateUpdate();
        }

        public GameNetworkStatus GameNetworkStatus { get; private set; }

        public int Ping
        {
            get { return 0; }
        }

        public float LastReceivePongTime
        {
            get { return 0; }
        }

        public PlayerInfo[] MatchPlayers { get; private set; }

        public int LocalPlayer
        {
            // PeerId is null until the real-time session assigns one, and -1 is returned until
            // then.
            get { return rt.PeerId ?? -1; }
        }

        public void Connect(MatchInfo data)
        {
            GameNetworkStatus = GameNetworkStatus.Connecting;
            // The ready callback sets Connected, and every packet received goes to OnPacket.
            rt.Configure(data.host, data.port, data.accessToken, null, null, ready => GameNetworkStatus = GameNetworkStatus.Connected, OnPacket);
            rt.Connect();
        }

        public void Disconnect()
        {
            GameNetworkStatus = GameNetworkStatus.Disconnected;
            rt.Disconnect();
        }

        public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false)
        {
            // With sendAll the target list is empty; otherwise it holds only peer id 0.
            // deliveryIntent is not passed on.
            return new Packet(rt, kind, sendAll ? new int[0] : new[] { 0 });
        }

        public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers)
        {
            return new Packet(rt, kind, targetPeers);
        }

        public void SetHandler(PacketKind kind, Action<IIncomingPacket> handler)
        {
            handlers[kind] = handler;
        }

        public void SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect)
        {
        }

        public void ClearHandlers()
        {
            handlers.Clear();
        }

        public void SendAnalyticsEvent(AnalyticsData gameEvent)
        {
        }

        public void SetAnalyticsUserData(Dictionary<string, object> data)
        {
        }

        public void IncAnalyticsUserData(Dictionary<string, object> data)
        {
        }

        void OnPacket(RTPacket packet)
        {
            // Opcodes are cast straight to PacketKind, and a packet with no handler is dropped.
            if (handlers.TryGetValue((PacketKind)packet.OpCode, out var handler))
                handler(new Packet(packet));
            // The data is disposed right after the handler returns, so a handler must read
            // everything it needs before it returns.
            packet.Data.Dispose();
        }

        /// <summary>A packet's fields by index from 1, both ways, as GameSparksInitializer writes and reads them.</summary>
        class Packet : IOutgoingPacket, IIncomingPacket
        {
            readonly GameSparksRTUnity rt;
            readonly int[] targets;
            RTData data;
            /// <summary>
            /// Writes and reads share this field index: each call takes the current value and moves
            /// it up by one, so fields must be read in the order they were written.
            /// </summary>
            uint index = 1;

            public Packet(GameSparksRTUnity rt, PacketKind kind, int[] targets)
            {
                this.rt = rt;
                this.targets = targets;
                Kind = kind;
                data = RTData.Get();
            }

            public Packet(RTPacket packet)
            {
                Sender = packet.Sender;
                data = packet.Data;
            }

            public PacketKind Kind { get; }

            public int Sender { get; }

            public void Send()
            {
                // Send releases the RTData after sending; SendWithoutDispose leaves it alive, so
                // the same packet can be sent again.
                SendWithoutDispose();
                data.Dispose();
            }

            public void SendWithoutDispose()
            {
                // Every send goes UNRELIABLE to the packet's targets, whatever intent the packet
                // was created with.
                rt.SendData((int)Kind, GameSparksRT.DeliveryIntent.UNRELIABLE, data, targets);
            }

            public void WriteInt(int value) => data.SetInt(index++, value);
            public void WriteLong(long value) => data.SetLong(index++, value);
            public void WriteFloat(float value) => data.SetFloat(index++, value);
            public void WriteDouble(double value) => data.SetDouble(index++, value);
            public void WriteString(string value) => data.SetString(index++, value);
            public void WriteVector2(Vector2 value) => data.SetVector2(index++, value);
            public void WriteVector3(Vector3 value) => data.SetVector3(index++, value);
            public void WriteVector4(Vector4 value) => data.SetVector4(index++, value);
            /// <summary>
            /// A quaternion is stored as one RTVector holding x, y, z and w in that order.
            /// </summary>
            public void WriteQuaternion(Quaternion value) => data.SetRTVector(index++, new RTVector(value.x, value.y, value.z, value.w));
            /// <summary>
            /// Value throws InvalidOperationException when the field at this index is missing.
            /// </summary>
            public int ReadInt() => data.GetInt(index++).Value;
            public long ReadLong() => data.GetLong(index++).Value;
            public float ReadFloat() => data.GetFloat(index++).Value;
            public double ReadDouble() => data.GetDouble(index++).Value;
            public string ReadString() => data.GetString(index++);
            public Vector2 ReadVector2() => data.GetVector2(index++).Value;
            public Vector3 ReadVector3() => data.GetVector3(index++).Value;
            public Vector4 ReadVector4() => data.GetVector4(index++).Value;
            public Quaternion ReadQuaternion() => throw new NotSupportedException();
        }
    }
}
