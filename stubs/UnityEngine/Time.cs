// Stand-in for Unity's engine (Time, Debug, Application, PlayerPrefs, Random): not the engine, only the members the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The fixed step of one frame, in seconds.</summary>
        public const float Step = 0.02f;

        public static float time { get; private set; }
        static float levelLoadTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Every frame is a fixed 0.02 s, scaled by timeScale, in this stub; Unity measures how
        /// long the last frame actually took, for both this and unscaledDeltaTime.
        /// </summary>
        public static float deltaTime => Step * timeScale;
        public static float unscaledDeltaTime => Step;
        public static float fixedDeltaTime { get; set; } = Step;

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += Step;
        }

        /// <summary>Called when a scene has been loaded: timeSinceLevelLoad counts from here.</summary>
        internal static void LevelLoaded()
        {
            levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = unscaledTime = levelLoadTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception,
    }

    public static class Debug
    {
        /// <summary>Where log lines go (standard error unless the host or a test sets it).</summary>
        public static TextWriter Output { get; set; } = Console.Error;

        static void Write(LogType type, string message, string stackTrace)
        {
            Output?.WriteLine(type == LogType.Log ? message : type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message?.ToString(), "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message?.ToString(), "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message?.ToString(), "");
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// These values can be set in this stub; in Unity version, identifier and isEditor are
        /// read-only and come from the build's settings.
        /// </summary>
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.program.client";
        public static bool isEditor { get; set; }

        /// <summary>Whether the device has a network (a setting).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The URLs the game asked the system to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            // Nothing is opened in this stub: the URL is only recorded. Unity hands it to the
            // system, which opens it in a browser or app.
            OpenedUrls.Add(url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        /// <summary>The file the values are kept in (a setting; tests use their own).</summary>
        public static string FilePath
        {
            get { return path; }
            set { path = value; values = null; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // In this stub each set writes the whole file at once; Unity keeps changes in memory
            // until Save or a normal quit.
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // Ints are kept as text here, so a key that SetString gave a non-numeric value makes
            // int.Parse throw; Unity keeps each type apart and gives defaultValue.
            return Values.TryGetValue(key, out var value) ? int.Parse(value) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void Save()
        {
            File.WriteAllText(path, JsonSerializer.Serialize(Values));
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static float value => (float)random.NextDouble();

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1);
                return v;
            }
        }

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }
    }
}
