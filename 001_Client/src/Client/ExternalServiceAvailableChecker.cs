using UnityEngine;

namespace Client
{
    /// <summary>
    /// Доступен ли интернет (внешние сервисы).
    /// </summary>
    public static class ExternalServiceAvailableChecker
    {
        public static bool IsAvailable
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }
    }
}
