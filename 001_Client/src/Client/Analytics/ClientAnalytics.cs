/*
 * Fans each call out to every registered IClientAnalytics, in the order the services were added.
 * Start reaches only the services added before it runs. An exception thrown by one service
 * propagates, so the services after it are not called.
 */
using System.Collections.Generic;

namespace Client.Analytics
{
    /// <summary>
    /// Передает события аналитики всем подключенным сервисам.
    /// </summary>
    public class ClientAnalytics
    {
        /// <summary>
        /// Every forwarding method reads this list. Duplicates are allowed, so a service added
        /// twice receives each call twice.
        /// </summary>
        readonly List<IClientAnalytics> implementors = new List<IClientAnalytics>();

        public void ClearImplementors()
        {
            implementors.Clear();
        }

        public void AddClientAnalytics(IClientAnalytics analytics)
        {
            implementors.Add(analytics);
        }

        public void Start()
        {
            foreach (var implementor in implementors) implementor.Start();
        }

        public void Update()
        {
            foreach (var implementor in implementors) implementor.Update();
        }

        public void SendEvent(AnalyticsData data)
        {
            foreach (var implementor in implementors) implementor.SendEvent(data);
        }

        public void SetUserData(Dictionary<string, object> data)
        {
            foreach (var implementor in implementors) implementor.SetUserData(data);
        }

        public void IncUserDataVal(Dictionary<string, object> data)
        {
            foreach (var implementor in implementors) implementor.IncUserDataVal(data);
        }
    }
}
