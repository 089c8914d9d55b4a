using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VRWARE.Cloud.Example;
using Xunit;

// The engine stand-in is one player per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VRWARE.Cloud.Launcher.Tests
{
    // The stand-in services (stubs/Server) on a free port of this machine.
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;
        public string Url { get; }
        public string DataDir { get; }

        public StandInServer(string dataDir = null)
        {
            DataDir = dataDir ?? Path.Combine(Harness.Root, "stubs/Server/data");
            _process = Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(Harness.Root, "stubs/Server/bin/Debug/net48/Server.exe")}\" --port 0 --data \"{DataDir}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true,
            });
            // Standard error is redirected, so it must be drained; a full pipe could stall the
            // server. The lines themselves are discarded.
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginErrorReadLine();
            // This blocks until the server prints its first line. Null means the process ended
            // before announcing a port.
            string line = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("server did not start");
            Url = line.Substring("listening ".Length).TrimEnd('/');
        }

        // Points the launcher's URLs at this server, the way the start command's setting does.
        public StandInServer Use()
        {
            const string storage = "https://kr1-api-object-storage.nhncloudservice.com/v1";
            UnityWebRequest.UrlMap = $"https://auth.service.example={Url}/auth;" +
                $"{storage}/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud={Url}/storage;" +
                $"{storage}/AUTH_<ACCOUNT_ID>/Demo/vrware-cloud={Url}/storage;" +
                $"https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud={Url}/storage";
            return this;
        }

        // A copy of the server's data that a test may change.
        public static string CopyData()
        {
            // A fresh GUID per call gives every copy its own folder, so tests editing data never
            // share files.
            string source = Path.Combine(Harness.Root, "stubs/Server/data"), target = Path.Combine(Path.GetTempPath(), "vrware-data-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // The +1 skips the separator after the source folder, leaving the path relative to
                // it.
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        // A server on a copy of the data whose JSON files (paths under the data folder) the changes edit.
        public static StandInServer Changed(params (string file, Action<JToken> change)[] changes)
        {
            string data = CopyData();
            foreach (var (file, change) in changes) Change(data, file, change);
            return new StandInServer(data);
        }

        public static void Change(string data, string file, Action<JToken> change)
        {
            string path = Path.Combine(data, file);
            var json = JToken.Parse(File.ReadAllText(path));
            change(json);
            // The edited token replaces the whole file; the server reads it only when started on
            // this folder.
            File.WriteAllText(path, json.ToString());
        }

        public void Dispose()
        {
            // Standard input is closed first; a process still running after 3 s is killed.
            // InvalidOperationException, raised when the process has already gone, is ignored so
            // disposal never fails a test.
            try { _process.StandardInput.Close(); if (!_process.WaitForExit(3000)) _process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    // Starts the launcher's scenes as the host example does, and drives its frames.
    public static class Harness
    {
        public static readonly string Root = FindRoot();
        private static StandInServer _server;

        static Harness()
        {
            // Keying the data folder by process id keeps saved state of separate test runs apart.
            Environment.SetEnvironmentVariable("VRWARE_DATA_DIR", Path.Combine(Path.GetTempPath(), "vrware-test-" + Process.GetCurrentProcess().Id));
            Environment.SetEnvironmentVariable("VRWARE_STRING_TABLES", Path.Combine(Root, "StringTables"));
            // The shared server belongs to no test, so it is stopped when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => _server?.Dispose();
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "VRWARE.Cloud.Launcher.csproj"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Created on first use and shared by every test that passes no server of its own.
        /// </summary>
        public static StandInServer Server => _server ??= new StandInServer();

        // Loads a scene of the launcher (Single mode) with Player Settings' version, against the shared server.
        public static void Start(string scene = "Initialize", string version = "1.0.0", StandInServer server = null)
        {
            (server ?? Server).Use();
            // Set before the scene loads, so the scene's start-up reads these values.
            Application.version = version;
            Application.productName = "VRWARE Cloud";
            Application.companyName = "Allavex";
            PlayerLoopHost.Initialize();
            LauncherScenes.Register();
            SceneManager.LoadScene(scene);
            // One frame lets the loaded scene run its start-up before the caller inspects it.
            PlayerLoopHost.RunFrame();
        }

        // Runs frames at about 60 per second until done() holds or the time is up; returns done().
        public static bool RunUntil(Func<bool> done, int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // done() is checked once more at the deadline, so a condition met in the last
                // frame still counts.
                if (clock.ElapsedMilliseconds >= timeoutMs) return done();
                long frameStart = clock.ElapsedMilliseconds;
                PlayerLoopHost.RunFrame();
                // This sleeps whatever is left of a 16 ms frame: a 5 ms frame sleeps 11 ms, and a
                // frame of 16 ms or more does not sleep.
                int rest = 16 - (int)(clock.ElapsedMilliseconds - frameStart);
                if (rest > 0) System.Threading.Thread.Sleep(rest);
            }
            return true;
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) PlayerLoopHost.RunFrame(); }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

        // What the example's `show` prints.
        public static string Show() => Output(() => Commands.Run("show"));

        // What the console gets while the action runs ([OpenURL] lines, Debug.Log).
        public static string Output(Action action)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // The console is restored even when the action throws.
            try { action(); } finally { Console.SetOut(previous); }
            return output.ToString();
        }

        // A typed command of the example (click, type, toggle, ...).
        public static void Command(string line) => Commands.Run(line);

        /// <summary>
        /// The scene is rendered again every frame until the text appears.
        /// </summary>
        public static bool Shows(string text, int timeoutMs = 15000) => RunUntil(() => Show().Contains(text), timeoutMs);
    }
}
