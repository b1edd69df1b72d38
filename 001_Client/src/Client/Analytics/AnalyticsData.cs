/*
 * Holds one analytics event: a name fixed at construction and a parameter dictionary that chained
 * AddParam calls fill.
 */
using System.Collections.Generic;

namespace Client.Analytics
{
    /// <summary>
    /// Событие аналитики: имя и параметры.
    /// </summary>
    public class AnalyticsData
    {
        public string EventName { get; private set; }

        public Dictionary<string, object> Params { get; private set; }

        public AnalyticsData(string eventName)
        {
            EventName = eventName;
            Params = new Dictionary<string, object>();
        }

        public AnalyticsData AddParam(string key, object value)
        {
            // The indexer overwrites an existing key, so the last value given for a key wins.
            Params[key] = value;
            return this;
        }
    }
}
