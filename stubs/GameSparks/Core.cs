// Stand-in for the GameSparks SDK (GameSparks.Core: GS, GSData, GSRequestData, the typed request and response bases): not the SDK, only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GameSparks.Api.Messages;
using GameSparks.Platforms;
using GameSparks.Server;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        static DefaultPlatform platform;

        public static Action<bool> GameSparksAvailable;

        public static readonly GSInstance Instance = new GSInstance();

        public static bool Available
        {
            get { return Platform.available; }
        }

        public static PlatformBase GSPlatform
        {
            get { return Platform; }
        }

        /// <summary>Ends the session (the game logs out): pending answers are dropped.</summary>
        public static void Reset()
        {
            Platform.queue.Clear();
            Platform.UserId = "";
            Platform.AuthToken = null;
        }

        /// <summary>The connection follows the backend's reachability on every frame: this only makes sure the SDK runs.</summary>
        public static void Reconnect()
        {
            _ = Platform;
        }

        /// <summary>The hidden object that pumps the SDK, made on first use. Once an engine reset has destroyed it,
        /// the app runs anew: the old run's listeners are dropped.</summary>
        internal static DefaultPlatform Platform
        {
            get
            {
                if (platform == null)
                {
                    if (!ReferenceEquals(platform, null))
                    {
                        GameSparksAvailable = null;
                        MatchFoundMessage.Listener = null;
                        MatchUpdatedMessage.Listener = null;
                        MatchNotFoundMessage.Listener = null;
                        ScriptMessage.Listener = null;
                    }
                    var gameObject = new GameObject("GameSparks");
                    UnityEngine.Object.DontDestroyOnLoad(gameObject);
                    platform = gameObject.AddComponent<DefaultPlatform>();
                }
                return platform;
            }
        }

        /// <summary>Sends a request; the backend answers on a later frame (a timeout when it is unreachable).</summary>
        internal static void Send(GSData request, Action<GSData> callback)
        {
            var p = Platform;
            string json = request.JSON, token = p.AuthToken;
            p.queue.Add(() =>
            {
                // The real SDK sends requests over the network to the GameSparks service. This
                // stub answers in process from Backend.Handle on a later frame, and answers with a
                // timeout error when Backend.Reachable is false.
                var response = GSData.Parse(Backend.Reachable ? Backend.Handle(json, token) : "{\"error\":{\"error\":\"timeout\"}}");
                if (response.ContainsKey("authToken"))
                {
                    p.AuthToken = response.GetString("authToken");
                    p.UserId = response.GetString("userId");
                }
                callback(response);
            });
        }

        /// <summary>A message from the backend, made when it is due (null: none).</summary>
        internal static void Push(Func<string> message, float delay)
        {
            Platform.queue.Add(() =>
            {
                string json = Backend.Reachable ? message() : null;
                if (json == null) return;
                var data = GSData.Parse(json);
                switch (data.GetString("@class"))
                {
                    case ".MatchFoundMessage":
                        Raise(MatchFoundMessage.Listener, data);
                        break;
                    case ".MatchUpdatedMessage":
                        Raise(MatchUpdatedMessage.Listener, data);
                        break;
                    case ".MatchNotFoundMessage":
                        Raise(MatchNotFoundMessage.Listener, data);
                        break;
                    case ".ScriptMessage":
                        Raise(ScriptMessage.Listener, data);
                        break;
                }
            }, delay);
        }

        static void Raise<T>(Action<T> listener, GSData data) where T : GSTypedResponse, new()
        {
            if (listener != null) listener(new T { BaseData = data });
        }
    }

    public class GSInstance
    {
        public int RetryBase { get; set; }
        public int RetryMax { get; set; }
    }

    public class GSData
    {
        readonly Dictionary<string, object> data;

        internal GSData() : this(new Dictionary<string, object>())
        {
        }

        internal GSData(IDictionary<string, object> data)
        {
            this.data = new Dictionary<string, object>(data);
        }

        public IDictionary<string, object> BaseData
        {
            get { return data; }
        }

        public string JSON
        {
            get { return JsonSerializer.Serialize(Plain(this)); }
        }

        public bool ContainsKey(string key)
        {
            return data.ContainsKey(key);
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public int? GetInt(string key)
        {
            return IsNumber(key) ? Convert.ToInt32(data[key]) : (int?)null;
        }

        public long? GetLong(string key)
        {
            return IsNumber(key) ? Convert.ToInt64(data[key]) : (long?)null;
        }

        public float? GetFloat(string key)
        {
            return IsNumber(key) ? Convert.ToSingle(data[key]) : (float?)null;
        }

        public bool? GetBoolean(string key)
        {
            return Get(key) as bool?;
        }

        public GSData GetGSData(string key)
        {
            return Get(key) as GSData;
        }

        public List<int> GetIntList(string key)
        {
            return GetList(key)?.Select(v => Convert.ToInt32(v)).ToList();
        }

        public List<long> GetLongList(string key)
        {
            return GetList(key)?.Select(v => Convert.ToInt64(v)).ToList();
        }

        public List<string> GetStringList(string key)
        {
            return GetList(key)?.Select(v => v as string).ToList();
        }

        internal List<GSData> GetGSDataList(string key)
        {
            return GetList(key)?.OfType<GSData>().ToList() ?? new List<GSData>();
        }

        internal void Set(string key, object value)
        {
            data[key] = value;
        }

        object Get(string key)
        {
            return data.TryGetValue(key, out var value) ? value : null;
        }

        bool IsNumber(string key)
        {
            var value = Get(key);
            return value is long || value is double;
        }

        List<object> GetList(string key)
        {
            return Get(key) as List<object>;
        }

        static object Plain(object value)
        {
            if (value is GSData d) return d.data.ToDictionary(p => p.Key, p => Plain(p.Value));
            if (value is List<object> list) return list.Select(Plain).ToList();
            return value;
        }

        internal static GSData Parse(string json)
        {
            using (var doc = JsonDocument.Parse(json))
                return (GSData)Read(doc.RootElement);
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new GSData();
                    foreach (var p in e.EnumerateObject()) d.data[p.Name] = Read(p.Value);
                    return d;
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(Read).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string key, string value)
        {
            Set(key, value);
            return this;
        }
    }

    public class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse, new()
    {
        readonly GSRequestData request = new GSRequestData();

        protected GSTypedRequest()
        {
            request.Set("@class", "." + GetType().Name);
        }

        protected TRequest Set(string key, object value)
        {
            request.Set(key, value);
            return (TRequest)this;
        }

        public void Send(Action<TResponse> callback)
        {
            GS.Send(request, data =>
            {
                if (callback != null) callback(new TResponse { BaseData = data });
            });
        }
    }

    /// <summary>A response or message: a view over the data the backend sent.</summary>
    public class GSTypedResponse
    {
        public GSData BaseData { get; internal set; }

        public bool HasErrors
        {
            get { return BaseData.ContainsKey("error"); }
        }

        public GSData Errors
        {
            get { return BaseData.GetGSData("error"); }
        }

        public GSData ScriptData
        {
            get { return BaseData.GetGSData("scriptData") ?? new GSData(); }
        }

        public string JSONString
        {
            get { return BaseData.JSON; }
        }

        internal IList<T> List<T>(string key, Func<GSData, T> make)
        {
            return BaseData.GetGSDataList(key).Select(make).ToList();
        }
    }

    /// <summary>Actions run on a later frame than the one they were added on (and not before their delay).</summary>
    internal class FrameQueue
    {
        readonly List<(int frame, float time, Action action)> items = new List<(int, float, Action)>();

        public void Add(Action action, float delay = 0)
        {
            items.Add((Time.frameCount, Time.time + delay, action));
        }

        public void Clear()
        {
            items.Clear();
        }

        public void Run(Action<Exception> report)
        {
            Predicate<(int frame, float time, Action action)> due = i => i.frame < Time.frameCount && i.time <= Time.time;
            var now = items.FindAll(due);
            items.RemoveAll(due);
            foreach (var item in now)
            {
                try
                {
                    item.action();
                }
                catch (Exception e)
                {
                    report(e);
                }
            }
        }
    }
}
