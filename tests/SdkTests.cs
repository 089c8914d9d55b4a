/*
 * Covers SDK parts shared by content apps and the launcher: a content app's start scene reaching
 * its main scene, reading app info from a started content app, reading the launch argument, and
 * round trips through AES, RSA and DPAPI. Two tests run child processes, the example executable or
 * Mono's C# shell, and read their standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using CryptographicException = System.Security.Cryptography.CryptographicException;
using Allavex.Framework.Cryptography;
using Allavex.VRWARE.Cloud.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using VRWARE.Cloud.Example;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    public class SdkTests
    {
        [Fact]
        public void ContentAppStartLoadsItsMainScene()
        {
            // The player loop host is set up before the load so that frames run and the scene
            // change can take place.
            PlayerLoopHost.Initialize();
            ContentAppScenes.Register("vrware_edu");
            SceneManager.LoadScene("ContentInitialize");
            Assert.True(Harness.RunUntil(() => SceneManager.GetActiveScene().name == "ContentMain"));
            Assert.Contains("ContentMain/Title \"ContentMain\"", Harness.Show());
            // Reaching the main scene must not have asked the program to quit.
            Assert.False(PlayerLoopHost.QuitRequested);
        }

        [Fact]
        public void ReadAppInfoReadsTheLineOfAStartedContentApp()
        {
            // These arguments make the example run as the vrware_edu content app and print its app
            // info.
            var process = Process.Start(new ProcessStartInfo(Path.Combine(Harness.Root, "example/bin/Debug/net48/VRWARE.Cloud.Example.exe"),
                "--content-app vrware_edu -vrware-cloud-get-appinfo") { UseShellExecute = false, RedirectStandardOutput = true });
            // Func_ReadAppInfo returns a task. RunUntil keeps frames going until it completes,
            // after which Result holds the parsed JSON.
            var read = GP_LaunchAppCommand.Func_ReadAppInfo(process);
            Assert.True(Harness.RunUntil(() => read.IsCompleted));
            Assert.Equal("vrware_edu", (string)read.Result["appId"]);
            Assert.Equal("Allavex", (string)read.Result["companyName"]);
            Assert.Equal("1.0.0", (string)read.Result["version"]);
        }

        // The launcher hands `-vrware-cloud-launch {json}` to the app it starts, but Mono drops ArgumentList (DESIGN.md);
        // so a small process (Mono's C# shell) started with that argument calls the project's reader.
        [Fact]
        public void ReadLaunchAppCommandReadsTheLaunchArgument()
        {
            // Prints the reader's result as compact JSON on a single line.
            string call = "System.Console.WriteLine(Allavex.VRWARE.Cloud.Core.GP_LaunchAppCommand.Func_ReadLaunchAppCommand().ToString(Newtonsoft.Json.Formatting.None));";
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Everything after -- reaches the script as program arguments. The JSON is passed
            // across several lines and expected back compacted.
            var shell = Process.Start(new ProcessStartInfo("csharp",
                $"-r:{bin}/VRWARE.Cloud.Launcher.dll -r:{bin}/Newtonsoft.Json.dll -e '{call}' " +
                "-- '-vrware-cloud-launch {\n  \"token\": \"testToken\",\n  \"sender\": \"VRWARE Cloud\"\n}'")
                { UseShellExecute = false, RedirectStandardOutput = true });
            string output = shell.StandardOutput.ReadToEnd();
            shell.WaitForExit();
            // Trim drops the newline that WriteLine adds.
            Assert.Equal("{\"token\":\"testToken\",\"sender\":\"VRWARE Cloud\"}", output.Trim());
        }

        [Fact]
        public void CryptographyRoundTrips()
        {
            const string plain = "auto login token ✓";
            Assert.Equal(plain, AES.Decrypt(AES.Encrypt(plain, "pass phrase"), "pass phrase"));
            // Generates a 1024-bit key pair; the call returns true on success.
            Assert.True(RSA.GenerateKeys(out string privateKey, out string publicKey, 1024));
            Assert.Equal(plain, RSA.Decrypt(RSA.Encrypt(plain, publicKey), privateKey));
            Assert.Equal(plain, WindowsDPAPI.Decrypt(WindowsDPAPI.Encrypt(plain)));
        }

        [Fact]
        public void AesWithAWrongPassPhraseDoesNotDecrypt()
        {
            string cipher = AES.Encrypt("auto login token", "pass phrase");
            // A wrong phrase may throw CryptographicException or return different text. Null
            // stands for the throw, and either case must differ from the plain text.
            string Wrong() { try { return AES.Decrypt(cipher, "other phrase"); } catch (CryptographicException) { return null; } }
            Assert.NotEqual("auto login token", Wrong());
        }
    }
}
