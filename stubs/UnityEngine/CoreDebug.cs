// Stand-in for Unity's engine (UnityEngine): Debug logging and Application.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert with the value 1, which this stub leaves out.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object _lock = new object();

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context argument is ignored here; in Unity it only links the console entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        // No renderer: lines are drawn nowhere.
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        private static void Write(LogType type, object message)
        {
            string text;
            string stackTrace;
            if (message is Exception e)
            {
                text = e.GetType().Name + ": " + e.Message;
                stackTrace = e.ToString();
            }
            else
            {
                text = message == null ? "Null" : message.ToString();
                // Plain Log messages get an empty stack trace here, whereas Unity by default hands
                // a script stack trace to the handlers for every log type.
                stackTrace = type == LogType.Log ? "" : Environment.StackTrace;
            }
            lock (_lock)
            {
                Console.Out.WriteLine(type == LogType.Log ? text : "[" + type + "] " + (type == LogType.Exception ? stackTrace : text));
                Console.Out.Flush();
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class Application
    {
        private static readonly ConcurrentQueue<Tuple<string, string, LogType>> _pending = new ConcurrentQueue<Tuple<string, string, LogType>>();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // Set by Quit(); the start program ends its loop when it sees it.
        public static bool IsQuitRequested { get; set; }

        public static bool isEditor => false;

        // No renderer: the frame rate is kept but paces nothing.
        public static int targetFrameRate { get; set; } = -1;

        // Setting UNITY_PERSISTENT_DATA_PATH moves it; by default a folder under the temp dir.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                path = string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "unity-persistent") : path;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Setting UNITY_DATA_PATH moves it; by default "Data" under the working directory.
        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "Data") : path;
            }
        }

        internal static void RaisePendingLogs()
        {
            while (_pending.TryDequeue(out var log))
            {
                RaiseLog(log.Item1, log.Item2, log.Item3);
            }
        }

        public static void Quit()
        {
            IsQuitRequested = true;
        }

        // The microphone is granted.
        public static bool HasUserAuthorization(UserAuthorization mode) => mode == UserAuthorization.Microphone;

        // Messages logged on other threads reach the handlers on the main thread, in the next frame.
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (!EngineLoop.OnMainThread)
            {
                _pending.Enqueue(Tuple.Create(condition, stackTrace, type));
                return;
            }
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[Exception] in log handler: " + e);
            }
        }
    }
}
