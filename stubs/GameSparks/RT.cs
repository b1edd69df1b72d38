// Stand-in for the GameSparks Real-Time SDK (GameSparks.RT, GameSparks.RT.Connection): not the SDK, only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GameSparks.Core;
using GameSparks.Server;
using UnityEngine;

namespace GameSparks.RT
{
    public static class GameSparksRT
    {
        public enum DeliveryIntent
        {
            RELIABLE,
            UNRELIABLE,
            UNRELIABLE_SEQUENCED,
        }
    }

    /// <summary>One peer's connection to a match on the Real-Time server stand-in; callbacks come on later frames.</summary>
    public class GameSparksRTUnity : MonoBehaviour
    {
        readonly FrameQueue inbox = new FrameQueue();
        string host, accessToken;
        int port;
        Action<int> onPlayerConnect, onPlayerDisconnect;
        Action<bool> onReady;
        Action<RTPacket> onPacket;
        Match match;

        public int? PeerId { get; private set; }

        public void Configure(string host, int port, string accessToken, Action<int> onPlayerConnect,
            Action<int> onPlayerDisconnect, Action<bool> onReady, Action<RTPacket> onPacket)
        {
            this.host = host;
            this.port = port;
            this.accessToken = accessToken;
            this.onPlayerConnect = onPlayerConnect;
            this.onPlayerDisconnect = onPlayerDisconnect;
            this.onReady = onReady;
            this.onPacket = onPacket;
        }

        public void Connect()
        {
            Disconnect();
            match = MatchServer.Connect(this, host, port, accessToken);
        }

        public void Disconnect()
        {
            if (match != null) match.Leave(this);
            match = null;
            PeerId = null;
            inbox.Clear();
        }

        /// <summary>No targets: every peer; 0: the server only. Returns the bytes sent (0 when not connected); lost while the server is not reachable.</summary>
        public int SendData(int opCode, GameSparksRT.DeliveryIntent intent, RTData data, params int[] targetPlayers)
        {
            if (match == null || PeerId == null) return 0;
            // The delivery intent is ignored here: every packet sent while the server is reachable
            // reaches the match. This differs from the real SDK, where RELIABLE packets travel
            // over TCP and the unreliable intents over UDP, which can drop or reorder them.
            if (MatchServer.Reachable) match.Receive(PeerId.Value, opCode, data, targetPlayers);
            return data.Size;
        }

        internal void Ready(int peerId)
        {
            inbox.Add(() =>
            {
                PeerId = peerId;
                if (onReady != null) onReady(true);
            });
        }

        internal void PlayerConnected(int peerId)
        {
            inbox.Add(() => onPlayerConnect?.Invoke(peerId));
        }

        internal void PlayerDisconnected(int peerId)
        {
            inbox.Add(() => onPlayerDisconnect?.Invoke(peerId));
        }

        internal void Deliver(RTPacket packet)
        {
            inbox.Add(() => onPacket?.Invoke(packet));
        }

        /// <summary>Delivers what came, and lets the match server play its frame.</summary>
        void Update()
        {
            inbox.Run(Debug.LogException);
            if (match != null) match.Tick();
        }

        void OnDestroy()
        {
            Disconnect();
        }
    }

    /// <summary>A packet's fields by index (from 1), pooled.</summary>
    public class RTData : IDisposable
    {
        static readonly Stack<RTData> pool = new Stack<RTData>();
        readonly Dictionary<uint, object> values = new Dictionary<uint, object>();
        bool pooled;

        public static RTData Get()
        {
            var data = pool.Count > 0 ? pool.Pop() : new RTData();
            data.pooled = false;
            return data;
        }

        /// <summary>A copy with the same fields, for another receiver.</summary>
        internal RTData Copy()
        {
            var copy = Get();
            foreach (var pair in values) copy.values[pair.Key] = pair.Value;
            return copy;
        }

        public void Dispose()
        {
            if (pooled) return;
            pooled = true;
            values.Clear();
            pool.Push(this);
        }

        RTData Set(uint index, object value)
        {
            values[index] = value;
            return this;
        }

        T? Get<T>(uint index) where T : struct
        {
            return values.TryGetValue(index, out var value) && value is T t ? t : (T?)null;
        }

        public RTData SetInt(uint index, int value)
        {
            return Set(index, value);
        }

        public RTData SetLong(uint index, long value)
        {
            return Set(index, value);
        }

        public RTData SetFloat(uint index, float value)
        {
            return Set(index, value);
        }

        public RTData SetDouble(uint index, double value)
        {
            return Set(index, value);
        }

        public RTData SetString(uint index, string value)
        {
            return Set(index, value);
        }

        public RTData SetVector2(uint index, Vector2 value)
        {
            return Set(index, value);
        }

        public RTData SetVector3(uint index, Vector3 value)
        {
            return Set(index, value);
        }

        public RTData SetVector4(uint index, Vector4 value)
        {
            return Set(index, value);
        }

        public RTData SetRTVector(uint index, RTVector value)
        {
            return Set(index, value);
        }

        public int? GetInt(uint index)
        {
            return Get<int>(index);
        }

        public long? GetLong(uint index)
        {
            return Get<long>(index);
        }

        public float? GetFloat(uint index)
        {
            return Get<float>(index);
        }

        public double? GetDouble(uint index)
        {
            return Get<double>(index);
        }

        public string GetString(uint index)
        {
            return values.TryGetValue(index, out var value) ? value as string : null;
        }

        public Vector2? GetVector2(uint index)
        {
            return Get<Vector2>(index);
        }

        public Vector3? GetVector3(uint index)
        {
            return Get<Vector3>(index);
        }

        public Vector4? GetVector4(uint index)
        {
            return Get<Vector4>(index);
        }

        public RTVector? GetRTVector(uint index)
        {
            return Get<RTVector>(index);
        }

        /// <summary>The size on the wire, roughly: a tag and the value.</summary>
        internal int Size
        {
            get
            {
                return 2 + values.Values.Sum(v => v is string s ? 2 + s.Length : v is long || v is double ? 9
                    : v is Vector2 ? 9 : v is Vector3 ? 13 : v is Vector4 || v is RTVector ? 17 : 5);
            }
        }
    }

    public struct RTVector
    {
        public float? x, y, z, w;

        public RTVector(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public class RTPacket
    {
        public int OpCode { get; internal set; }
        public int Sender { get; internal set; }
        public RTData Data { get; internal set; }
        public int PacketSize { get; internal set; }
    }
}

namespace GameSparks.RT.Connection
{
    /// <summary>The game's proxy layer: no proxying here, every address maps to itself.</summary>
    public static class ProxyAddress
    {
        public static IPEndPoint addressServerEndPoint;

        public static IPEndPoint GetTcp(IPEndPoint endPoint)
        {
            return endPoint;
        }

        public static IPEndPoint GetUdp(string key, IPEndPoint endPoint)
        {
            return endPoint;
        }
    }

    public static class ProxyTool
    {
        public static Func<IPEndPoint, IPEndPoint> TcpProxy;
        public static Func<IPEndPoint, IPEndPoint> UdpProxy;
    }
}
