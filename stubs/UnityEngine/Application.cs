// Stand-in for UnityEngine.Application, Time, Debug (with ILogger/ILogHandler/LogType), SystemInfo, GUIUtility and
// Caching (Unity core), as a Windows player would report them. The host sets version/productName/companyName
// like Player Settings; the data folder is <current dir>/.data or $VRWARE_DATA_DIR.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17, WindowsServer = 42 }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "DefaultProduct";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string unityVersion => "2022.3.62f1";

        // The folder that stands for the player's install and user folders.
        static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("VRWARE_DATA_DIR") is string d && d.Length > 0
            ? d : Path.Combine(Directory.GetCurrentDirectory(), ".data"));
        static string Slashes(string p) => p.Replace('\\', '/');
        public static string dataPath => Slashes(Path.Combine(Root, "Player_Data"));
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(Root, "LocalLow", companyName, productName);
                Directory.CreateDirectory(p);
                return Slashes(p);
            }
        }

        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);

        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode goes unused here; Unity's standalone players return it as the process exit
        /// code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            PlayerPrefs.Save();
            PlayerLoopHost.QuitRequested = true;
        }
    }

    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_last = -1;
        public static float deltaTime => unscaledDeltaTime;   // no time scale here
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;

        // Called by the player loop at the start of each frame.
        internal static void BeginFrame()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            // Both unscaledDeltaTime and deltaTime are capped at 1/3 s here; in Unity only
            // deltaTime is capped, by Time.maximumDeltaTime, whose default is 1/3 s.
            float dt = s_last < 0 ? 1f / 60f : (float)Math.Min(now - s_last, 1.0 / 3.0);
            s_last = now;
            unscaledDeltaTime = dt;
        }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        void Log(LogType logType, object message);
    }

    // Writes to the console: plain lines for logs, prefixed ones for warnings, errors and exceptions.
    sealed class ConsoleLogger : ILogger
    {
        public ILogHandler logHandler { get; set; }
        public ConsoleLogger() { logHandler = this; }
        public void Log(LogType logType, object message) => Write(logType, message?.ToString() ?? "Null");
        public void LogFormat(LogType logType, Object context, string format, params object[] args) => Write(logType, string.Format(format, args));
        public void LogException(Exception e, Object context) => Write(LogType.Exception, e?.ToString());

        static void Write(LogType t, string text)
        {
            var prefix = t == LogType.Log ? "" : t == LogType.Warning ? "[Warning] " : t == LogType.Exception ? "[Exception] " : "[Error] ";
            Console.WriteLine(prefix + text);
        }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new ConsoleLogger();
        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
    }

    public static class SystemInfo
    {
        // Stable per machine, 40 hex digits like the Windows player's.
        public static string deviceUniqueIdentifier { get; } = Hash(Environment.MachineName + (File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : ""));
        public static string operatingSystem => "Windows 11  (10.0.22631) 64bit";

        static string Hash(string s)
        {
            using (var sha = SHA1.Create()) return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }
    }

    public static class GUIUtility
    {
        private static string s_copyBuffer = "";
        // The clipboard; what is copied is printed, as OpenURL prints its URL.
        public static string systemCopyBuffer
        {
            get => s_copyBuffer;
            set { s_copyBuffer = value; Console.WriteLine("[clipboard] " + value); }
        }
    }

    public static class Caching
    {
        public static bool ready => true;
    }
}
