// The host example: does the part of Unity's player (start, frames, Player Settings) and of the
// scene files (scene builders in Scenes*.cs), and reads typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace VRWARE.Cloud.Example
{
    /// <summary>
    /// Build index 0 is loaded whichever scene set was registered, so both Register methods must
    /// put their start scene at index 0.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Player Settings
            Application.version = Environment.GetEnvironmentVariable("VRWARE_APP_VERSION") ?? "1.0.0";
            Application.productName = "VRWARE Cloud";
            Application.companyName = "Allavex";

            PlayerLoopHost.Initialize();
            // When --content-app is present, the argument after it is the app id and only the
            // content-app scenes are registered; if it is the last argument, usage is printed and
            // the exit code is 2.
            int contentApp = Array.IndexOf(args, "--content-app");
            if (contentApp >= 0)
            {
                if (contentApp + 1 >= args.Length)
                {
                    Console.Error.WriteLine("usage: --content-app <appId> [-vrware-cloud-get-appinfo]");
                    return 2;
                }
                ContentAppScenes.Register(args[contentApp + 1]);
            }
            else
            {
                LauncherScenes.Register();
            }
            SceneManager.LoadScene(0);

            var commands = new ConcurrentQueue<string>();
            // Reading standard input on a background thread keeps frames running while no line has
            // been typed; end of input queues "quit".
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) commands.Enqueue(line);
                commands.Enqueue("quit");
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            long waitUntil = 0;
            while (!PlayerLoopHost.QuitRequested)
            {
                long frameStart = clock.ElapsedMilliseconds;
                // At most one command runs per frame, and Commands.Run returns a pause in
                // milliseconds: returning 500 at frameStart 1000 holds the next command until
                // 1500.
                if (frameStart >= waitUntil && commands.TryDequeue(out var command))
                {
                    waitUntil = frameStart + Commands.Run(command);
                }
                PlayerLoopHost.RunFrame();
                // Frames aim at 16 ms: a 10 ms frame sleeps 6 ms, and a frame of 16 ms or more
                // does not sleep.
                int rest = 16 - (int)(clock.ElapsedMilliseconds - frameStart);
                if (rest > 0) Thread.Sleep(rest);
            }
            return 0;
        }
    }
}
