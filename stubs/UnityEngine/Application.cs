// Stand-in for the Unity engine: Application, Debug and the device facts (SystemInfo, Screen,
// Handheld). Values a real device would give are settable here by the start program.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        Android = 11
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback logCallback;
        static readonly Dictionary<string, int> levelIndices = new Dictionary<string, int>();

        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;
        /// <summary>
        /// Settable here, and Application.Reset puts it back to Android; in Unity, platform is
        /// read-only and reports the player actually running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string loadedLevelName { get; internal set; } = "";

        public static void Quit()
        {
            Engine.Quit();
        }

        public static void LoadLevel(string name) { Engine.LoadScene(name, false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.QueueLoad(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.QueueLoad(name, true); }

        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

        /// <summary>
        /// Numbers levels in the order they are first looked up (the first name gets 0, the next
        /// 1), not by build settings, so the index OnLevelWasLoaded gets can differ from Unity's.
        /// </summary>
        internal static int LevelIndex(string name)
        {
            if (!levelIndices.TryGetValue(name, out int index)) levelIndices[name] = index = levelIndices.Count;
            return index;
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            try
            {
                logCallback?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[log callback failed] " + e);
            }
        }

        internal static void Reset()
        {
            logCallback = null;
            logMessageReceived = null;
            platform = RuntimePlatform.Android;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            loadedLevelName = "";
            levelIndices.Clear();
        }
    }

    public static partial class Debug
    {
        /// <summary>
        /// Log and LogWarning print nothing here and only reach the log callbacks; only errors and
        /// asserts go to the error stream.
        /// </summary>
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Console.Error.WriteLine("[Exception] " + exception);
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Error || type == LogType.Assert)
                Console.Error.WriteLine("[" + type + "] " + text);
            Application.Log(text, type == LogType.Error ? Environment.StackTrace : "", type);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static partial class SystemInfo
    {
        static string uniqueId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                {
                    using (var md5 = MD5.Create())
                    {
                        // Hashes the machine name, so every run on one machine gets the same
                        // identifier, where Unity takes it from the device.
                        var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                        var sb = new StringBuilder();
                        foreach (var b in hash) sb.Append(b.ToString("x2"));
                        uniqueId = sb.ToString();
                    }
                }
                return uniqueId;
            }
        }
    }

    public static partial class Screen
    {
        /// <summary>
        /// Settable here, and Screen.Reset restores 1280 by 720; in Unity, width and height are
        /// read-only and come from the display.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;

        internal static void Reset()
        {
            width = 1280;
            height = 720;
        }
    }

    public static partial class Handheld
    {
        public static void Vibrate() { }
    }
}
