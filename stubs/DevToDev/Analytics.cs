// Stand-in for the DevToDev analytics SDK: not the SDK; it records the events and user data it is given.
using System;
using System.Collections.Generic;

namespace DevToDev
{
    public static class Analytics
    {
        public static string UserId { get; set; }

        /// <summary>The events received, in order, with their parameters.</summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>The user data as last set or incremented.</summary>
        public static readonly Dictionary<string, object> UserData = new Dictionary<string, object>();

        public static void Initialize(string appId, string secretKey)
        {
        }

        public static void CustomEvent(string eventName, Dictionary<string, object> parameters)
        {
            Events.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, new Dictionary<string, object>(parameters)));
        }

        public static void SetUserData(string key, object value)
        {
            UserData[key] = value;
        }

        public static void IncrementUserData(string key, object value)
        {
            UserData[key] = (UserData.TryGetValue(key, out var current) ? Convert.ToDouble(current) : 0) + Convert.ToDouble(value);
        }
    }
}
