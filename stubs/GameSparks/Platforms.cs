// Stand-in for the GameSparks SDK (GameSparks.Platforms, GameSparksSettings): not the SDK, only the members the game calls.
using System;
using GameSparks.Core;
using GameSparks.Server;
using UnityEngine;

namespace GameSparks.Platforms
{
    /// <summary>The SDK's MonoBehaviour: the session, and the pump that delivers answers and messages on later frames.</summary>
    public class PlatformBase : MonoBehaviour
    {
        internal readonly FrameQueue queue = new FrameQueue();
        internal bool available;
        readonly int born = Time.frameCount;

        public string UserId { get; set; } = "";
        public string AuthToken { get; set; }

        /// <summary>Gets the exceptions thrown by the game's callbacks.</summary>
        public Action<Exception> ExceptionReporter;

        void Update()
        {
            if (Time.frameCount <= born) return;
            // Availability here follows Backend.Reachable, checked each frame, rather than a live
            // connection as in the SDK.
            if (available != Backend.Reachable)
            {
                available = Backend.Reachable;
                try
                {
                    if (GS.GameSparksAvailable != null) GS.GameSparksAvailable(available);
                }
                catch (Exception e)
                {
                    Report(e);
                }
            }
            queue.Run(Report);
        }

        void Report(Exception e)
        {
            if (ExceptionReporter != null) ExceptionReporter(e);
            else Debug.LogException(e);
        }
    }

    public class DefaultPlatform : PlatformBase
    {
        public static int connectAttempts;
    }
}

public static class GameSparksSettings
{
    public class AnalyticsSettings
    {
        public string DevToDevAppId = "";
        public string DevToDevSecretKey = "";
    }

    // As the game's GameSparks settings asset holds them: the key also names the state server's stack.
    public static string ApiKey = "freeblood";
    public static bool ConnectToStateServer = true;
    public static AnalyticsSettings AnalyticsConfig = new AnalyticsSettings();
}
