using System.Collections.Generic;

namespace Client.Analytics
{
    /// <summary>
    /// Сервис аналитики, которому ClientAnalytics передает события.
    /// </summary>
    public interface IClientAnalytics
    {
        void Start();
        void Update();
        void SendEvent(AnalyticsData data);
        void SetUserData(Dictionary<string, object> data);
        void IncUserDataVal(Dictionary<string, object> data);
    }
}
