/*
 * Adapts IClientAnalytics to the DevToDev SDK. The app id and key given at construction are passed
 * to Initialize on Start. Events go to CustomEvent with their parameter dictionary, and user data
 * is sent one key at a time.
 */
using System.Collections.Generic;

namespace Client.Analytics
{
    /// <summary>
    /// Аналитика DevToDev.
    /// </summary>
    public class DevToDevAnalytics : IClientAnalytics
    {
        readonly string appId;
        readonly string secretKey;

        public DevToDevAnalytics(string appId, string secretKey)
        {
            this.appId = appId;
            this.secretKey = secretKey;
        }

        public void Init(string deviceId)
        {
            // Init is not part of IClientAnalytics, so ClientAnalytics never calls it. The device
            // id becomes the SDK's user id.
            DevToDev.Analytics.UserId = deviceId;
        }

        public void Start()
        {
            DevToDev.Analytics.Initialize(appId, secretKey);
        }

        public void Update()
        {
        }

        public void SendEvent(AnalyticsData data)
        {
            DevToDev.Analytics.CustomEvent(data.EventName, data.Params);
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            foreach (var pair in data) DevToDev.Analytics.SetUserData(pair.Key, pair.Value);
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
            foreach (var pair in data) DevToDev.Analytics.IncrementUserData(pair.Key, pair.Value);
        }
    }
}
