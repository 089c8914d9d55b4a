/*
 * Tests the item buttons (install, pause, resume, cancel, update, launch, uninstall and download
 * page) end to end. Each test builds the launcher on an edited copy of the server data through
 * Launcher(), then clicks buttons, answers popups and waits on shown fields. The static
 * constructor runs once per run. It puts a logging powershell.exe wrapper first on PATH and sets
 * the environment variables it and the installs read. The constructor makes the per-run folder,
 * and Dispose removes the registry keys, folders and server that a test leaves. Some tests call
 * GP_AppInstaller, GP_AppLauncher or GP_AppDownloader directly to check callback threads and
 * download results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Allavex.Framework.Core;
using Allavex.VRWARE.Cloud.Launcher;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VRWARE.Cloud.Example;
using Xunit;
using static VRWARE.Cloud.Launcher.Tests.TestSupport;

namespace VRWARE.Cloud.Launcher.Tests
{
    // The item buttons' actions through GP_AppController and its downloader, installer and launcher, against the stand-in
    // server, the App and PowerShell stand-ins and Mono's registry. Registry keys, installers and app files of the data
    // carry a per-run suffix, installs go to a per-run folder, and a wrapper on PATH logs the PowerShell calls.
    public sealed class AppActionsTests : IDisposable
    {
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER where the apps are looked up; Dispose deletes the
        /// suffixed subkeys below it.
        /// </summary>
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Suffix is "_a" plus the first 8 hex digits of a new Guid, e.g. "_a3f9c0e12", so
        /// DemoStudio's key becomes "DemoStudio_a3f9c0e12". It is static, so every test in one run
        /// shares it.
        /// </summary>
        private static readonly string Suffix = "_a" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private static readonly string Tmp = Path.Combine(Path.GetTempPath(), "vrware-actions" + Suffix);
        private static readonly string Programs = Path.Combine(Tmp, "Programs"), PowerShellLog = Path.Combine(Tmp, "powershell.log");
        private static readonly string AppExe = Path.Combine(Harness.Root, "stubs/App/bin/Debug/net48/App.exe");
        private StandInServer _server;

        /// <summary>
        /// The bin folder has no suffix, so the wrapper is written only if it does not exist yet.
        /// It is written under a suffixed name, made executable, then moved into place. This way
        /// powershell.exe never appears half-written or not yet executable. The wrapper appends its
        /// arguments to the file named by VRWARE_TEST_PS_LOG, then execs the stub powershell.exe.
        /// </summary>
        static AppActionsTests()
        {
            string bin = Path.Combine(Path.GetTempPath(), "vrware-actions-bin"), wrapper = Path.Combine(bin, "powershell.exe");
            Directory.CreateDirectory(bin);
            if (!File.Exists(wrapper))
            {
                File.WriteAllText(wrapper + Suffix, $"#!/bin/sh\necho \"$*\" >> \"$VRWARE_TEST_PS_LOG\"\nexec '{Harness.Root}/stubs/bin/powershell.exe' \"$@\"\n");
                Process.Start("chmod", $"+x \"{wrapper + Suffix}\"").WaitForExit();
                File.Move(wrapper + Suffix, wrapper);
            }
            // Putting bin first on the colon-separated PATH makes the wrapper shadow the stub
            // powershell.exe in stubs/bin.
            Environment.SetEnvironmentVariable("PATH", $"{bin}:{Harness.Root}/stubs/bin:{Environment.GetEnvironmentVariable("PATH")}");
            Environment.SetEnvironmentVariable("VRWARE_TEST_PS_LOG", PowerShellLog);
            // Installed() builds its paths from Programs, so installs are expected under this
            // per-run folder.
            Environment.SetEnvironmentVariable("VRWARE_INSTALL_DIR", Programs);
        }

        /// <summary>
        /// xUnit makes a new instance per test, and Dispose deletes Tmp, so every test recreates
        /// it.
        /// </summary>
        public AppActionsTests() => Directory.CreateDirectory(Tmp);

        public void Dispose()
        {
            // Passing false makes DeleteSubKeyTree skip keys that were never created instead of
            // throwing.
            foreach (var app in new[] { "DemoStudio", "DemoViewer", "DemoLink" }) Registry.CurrentUser.DeleteSubKeyTree(Uninstall + app + Suffix, false);
            _server?.Dispose();
            // Download("") is the downloader's App folder itself. _server?.DataDir is null when
            // Launcher() never ran, and the null check skips it. The server is disposed first,
            // then its data copy is deleted.
            foreach (var dir in new[] { Tmp, Download(""), _server?.DataDir }) if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // The launcher scene on a data copy whose Windows apps carry this run's suffix, after the licence result.
        private void Launcher(Action<JToken> edit = null)
        {
            // For each platform detail with a registry entry, the suffix is added to the key. The
            // installer URL's last segment up to "_Setup" is rewritten to the new key, e.g.
            // ".../DemoStudio_Setup.exe" becomes ".../DemoStudio_a3f9c0e12_Setup.exe". The app
            // file name becomes key.exe. A test's edit runs after this, so it sees the suffixed
            // data.
            _server = StandInServer.Changed(("storage/client/production/metadata/Apps.json", apps =>
            {
                foreach (var detail in apps.SelectTokens("data[*].platform_details[*]").Where(d => d["registry"] != null))
                {
                    string key = (string)detail["registry"]["key"] + Suffix;
                    detail["registry"]["key"] = key;
                    if (detail.SelectToken("installation.installer_file_url") is JValue url) url.Value = Regex.Replace((string)url, "[^/]+_Setup", key + "_Setup");
                    if (detail.SelectToken("execution.app_file_name") != null) detail["execution"]["app_file_name"] = key + ".exe";
                }
                edit?.Invoke(apps);
            }));
            // Removing the usage file makes the dates that Usage() reads come only from this
            // test's actions.
            File.Delete(Path.Combine(GP_Utility.DataPath, "AppUsageTrackingInfo.json"));
            TestSupport.Launcher(_server);
            // The DemoMobile item appearing is taken as the sign that the app list is built.
            Assert.True(Harness.RunUntil(() => Item("DemoMobile") != null));
        }

        // Runs the App stand-in's installer as a setup would have, before the launcher starts.
        private static void PreInstall(string app)
        {
            // The setup is named as the rewritten installer URL would name it. The process is
            // awaited, so the app is on disk before the launcher starts.
            string setup = Path.Combine(Tmp, app + Suffix + "_Setup.exe");
            File.Copy(AppExe, setup, true);
            using (var process = Process.Start(setup)) process.WaitForExit();
        }

        /// <summary>
        /// Matches the rewritten app_file_name:
        /// Programs/DemoStudio_a3f9c0e12/DemoStudio_a3f9c0e12.exe.
        /// </summary>
        private static string Installed(string app) => Path.Combine(Programs, app + Suffix, app + Suffix + ".exe");
        /// <summary>
        /// With "" this gives the download folder; otherwise it gives the setup file the downloader
        /// writes there.
        /// </summary>
        private static string Download(string app) => Path.Combine(GP_Utility.TempPath, "App", app == "" ? "" : app + Suffix + "_Setup.exe");
        /// <summary>
        /// Returns 0 for a missing file, so polling can begin before the download has created it.
        /// </summary>
        private static long Length(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;
        private static long Size => new FileInfo(AppExe).Length;

        /// <summary>
        /// On failure, the message carries the field and the harness's dump of what is shown.
        /// </summary>
        private static void Until(string id, string field) => Assert.True(Harness.RunUntil(() => Shown(Item(id), field)), field + Harness.Show());
        private static void Answer(string question)
        {
            Assert.True(Harness.Shows(question));
            Harness.Command("click PositiveButton");
        }
        /// <summary>
        /// Usage entries are keyed by the app id without the suffix, since Launcher() only renames
        /// keys and files.
        /// </summary>
        private static JToken Usage(string id) => JObject.Parse(File.ReadAllText(Path.Combine(GP_Utility.DataPath, "AppUsageTrackingInfo.json")))[id];
        /// <summary>
        /// Returns "" when the wrapper has not run yet in this run.
        /// </summary>
        private static string PowerShell() => File.Exists(PowerShellLog) ? File.ReadAllText(PowerShellLog) : "";

        [Fact]
        public void InstallAsksThenDownloadsWithPauseResumeAndCancelAndInstallsToLaunch()
        {
            Launcher();
            Until("DemoStudio", "_installButton");
            Click(Item("DemoStudio"), "_installButton");
            // The size in the question is formatted from App.exe's length, so the server's
            // download must be that file.
            Answer($"\"Install Demo Studio? ({GP_Utility.FormatFileSize((ulong)Size)})\"");
            Until("DemoStudio", "_progressPauseButton");
            string file = Download("DemoStudio");
            Assert.True(Harness.RunUntil(() => Length(file) > 0), "started");
            Click(Item("DemoStudio"), "_progressPauseButton");
            Until("DemoStudio", "_progressPlayButton");
            long paused = Length(file);
            // The condition never holds, so this simply lets the harness run for 300 units. That
            // gives a paused download time to grow if it wrongly kept going.
            Harness.RunUntil(() => false, 300);
            // The download paused part-way, and the file did not grow while paused.
            Assert.True(paused < Size && Length(file) == paused, $"{paused} {Length(file)}");

            Click(Item("DemoStudio"), "_progressPlayButton");   // goes on from the bytes on disk: the whole file only if the Range held
            Until("DemoStudio", "_progressPauseButton");
            Assert.True(Harness.RunUntil(() => Length(file) > paused), "resumed " + Length(file));
            Click(Item("DemoStudio"), "_progressCancelButton");
            Until("DemoStudio", "_installButton");
            Assert.False(Shown(Item("DemoStudio"), "_progressUI"));
            Harness.Frames(5);   // the cancelled request lets go of the file

            Click(Item("DemoStudio"), "_installButton");
            // Only the start of the question is checked on the second install.
            Answer("\"Install Demo Studio?");
            // The installing state may pass too quickly to catch, so either button counts as
            // progress.
            Assert.True(Harness.RunUntil(() => Shown(Item("DemoStudio"), "_installingButton") || Shown(Item("DemoStudio"), "_launchButton")), "installing");
            Until("DemoStudio", "_launchButton");
            Assert.True(File.ReadAllBytes(Installed("DemoStudio")).SequenceEqual(File.ReadAllBytes(AppExe)));
            // The setup file is gone once the install finishes.
            Assert.False(File.Exists(file));
            Assert.NotEqual(default, (DateTime)Usage("DemoStudio")["last_install_date"]);
        }

        [Fact]
        public void ChangedAppShowsUpdateAndUpdatesThroughTheSamePath()
        {
            PreInstall("DemoStudio");
            // Appending bytes makes the installed exe differ from the served app, which the test
            // expects to show as the update button.
            File.AppendAllText(Installed("DemoStudio"), "changed");
            Launcher();
            Until("DemoStudio", "_updateButton");
            Click(Item("DemoStudio"), "_updateButton");
            Answer($"\"Update Demo Studio? ({GP_Utility.FormatFileSize((ulong)Size)})\"");
            Until("DemoStudio", "_progressUI");
            Until("DemoStudio", "_launchButton");
            Assert.True(File.ReadAllBytes(Installed("DemoStudio")).SequenceEqual(File.ReadAllBytes(AppExe)));
            Assert.NotNull(Usage("DemoStudio"));
        }

        [Fact]
        public void LaunchStartsTheExeWithItsArgumentAndShowsLaunchingUntilItExits()
        {
            PreInstall("DemoStudio");
            Launcher();
            Until("DemoStudio", "_launchButton");
            Click(Item("DemoStudio"), "_launchButton");
            // Get reads the launcher's private container of running apps, keyed by app id.
            var running = (IDictionary)Harness.Find<GP_AppLauncher>().Get("_currentAppLaunchContainer");
            var start = ((Process)running["DemoStudio"].Get("_launchProcess")).StartInfo;
            Assert.Equal(Installed("DemoStudio"), start.FileName);
            var argument = Assert.Single(start.ArgumentList);   // Mono 6.8 does not hand ArgumentList to the process (DESIGN.md)
            Assert.StartsWith("-vrware-cloud-launch {", argument);
            // The JSON after the "-vrware-cloud-launch " prefix names the sender.
            Assert.Equal("VRWARE Cloud", (string)JObject.Parse(argument.Substring("-vrware-cloud-launch ".Length))["sender"]);
            Until("DemoStudio", "_launchingButton");
            Until("DemoStudio", "_launchButton");
            // The entry leaves the container once the launched app exits.
            Assert.Empty(running);
            Assert.NotEqual(default, (DateTime)Usage("DemoStudio")["last_launch_date"]);
        }

        // The installer, the app and the uninstaller end on their own threads; their results reach the callers on the main thread.
        [Fact]
        public void InstallLaunchAndUninstallReportTheirEndOnTheMainThread()
        {
            Launcher();
            var app = (AppData)Item("DemoStudio").Get("_appData");
            var ends = new List<(string, int)>();
            // Records each callback's result text with the thread it ran on.
            void End<T>(T result) => ends.Add((result.ToString(), System.Threading.Thread.CurrentThread.ManagedThreadId));
            string setup = Path.Combine(Tmp, "DemoStudio" + Suffix + "_Setup.exe");
            File.Copy(AppExe, setup, true);
            Harness.Find<GP_AppInstaller>().Func_InstallApp(setup, app, End);
            Assert.True(Harness.RunUntil(() => ends.Count == 1));
            Harness.Find<GP_AppLauncher>().Func_LaunchApp(Installed("DemoStudio"), app, End);
            // A launch reports twice, Start and then Exited, so the count goes from 1 to 3.
            Assert.True(Harness.RunUntil(() => ends.Count == 3));
            string uninstaller = Path.Combine(Programs, "DemoStudio" + Suffix, "DemoStudio" + Suffix + "_Uninstall.exe");
            Harness.Find<GP_AppInstaller>().Func_UninstallApp(uninstaller, app, End);
            Assert.True(Harness.RunUntil(() => ends.Count == 4));
            int main = PlayerLoopHost.MainThreadId;
            // All four results must arrive on the player loop's main thread, in this order.
            Assert.Equal(new[] { ("Success", main), ("Start", main), ("Exited", main), ("Success", main) }, ends);
        }

        [Fact]
        public void APopupThatAPopupsButtonOpensStaysShown()
        {
            Launcher();
            var controller = Harness.Find<GP_AppController>();
            // The uninstall popup's positive action opens the invalid-data popup while the first
            // popup is being answered.
            GP_PopupController.Func_Popup((GP_BasePopupData)controller.Get("_uninstallPopup"),
                () => GP_PopupController.Func_Popup((GP_BasePopupData)controller.Get("_appDataInvalidPopup")), descriptionArgs: new object[] { "Demo Studio" });
            Answer("\"Uninstall Demo Studio?\"");
            // After the first popup closes, the second must still be shown, and its button must be
            // reachable by the pointer.
            Harness.Frames(30);
            Assert.Contains("Description \"The app's information is not valid.", Harness.Show());
            Assert.True(UnityEngine.EventSystems.PointerInput.CanReach(GameObject.Find("PositiveButton")));
        }

        [Fact]
        public void UriProtocolAppLaunchesThroughPowerShell()
        {
            PreInstall("DemoLink");
            Launcher();
            Until("DemoLink", "_launchButton");
            Click(Item("DemoLink"), "_launchButton");
            // The wrapper's log shows the app's URI being started through PowerShell.
            Assert.Contains("-Command start 'demolink://'", PowerShell());
        }

        [Fact]
        public void UninstallAsksRunsTheRegistrysUninstallerAndShowsInstallAgain()
        {
            PreInstall("DemoStudio");
            Launcher();
            Until("DemoStudio", "_deleteButton");
            Click(Item("DemoStudio"), "_deleteButton");
            Answer("\"Uninstall Demo Studio?\"");
            Until("DemoStudio", "_uninstallingButton");
            Until("DemoStudio", "_installButton");
            Assert.False(File.Exists(Installed("DemoStudio")));
            // The uninstaller removes both the installed exe and the suffixed registry key.
            Assert.Null(Registry.CurrentUser.OpenSubKey(Uninstall + "DemoStudio" + Suffix));
        }

        [Fact]
        public void AppWithoutInstallerUrlOpensItsDownloadPageThroughPowerShell()
        {
            const string page = "https://www.vrware.example/apps/demo-viewer/download";
            Launcher(apps =>
            {
                var installation = (JObject)apps.SelectToken("data[?(@.app_id=='DemoViewer')].platform_details[0].installation");
                installation.Remove("installer_file_url");
                installation["download_page"] = page;
            });
            Until("DemoViewer", "_installButton");
            Click(Item("DemoViewer"), "_installButton");
            Assert.Contains($"-Command start '{page}'", PowerShell());
            // Opening a download page asks no confirmation, so no PositiveButton is shown.
            Assert.DoesNotContain("PositiveButton", Harness.Show());
        }

        // The downloader as the controller calls it, with bytes already on disk; returns its results.
        private static AppDownloadResult[] Download(byte[] onDisk, List<float> reported = null)
        {
            var app = (AppData)Item("DemoStudio").Get("_appData");
            string file = Download("DemoStudio");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, onDisk);
            var results = new List<AppDownloadResult>();
            Harness.Find<GP_AppDownloader>().Func_DownloadApp(app, (_, value) => reported?.Add(value), results.Add, _ => { });
            Assert.True(Harness.RunUntil(() => results.Contains(AppDownloadResult.Failed) || results.Contains(AppDownloadResult.Success)));
            return results.ToArray();
        }

        [Fact]
        public void ResumedDownloadsProgressNeverGoesBackwards()
        {
            Launcher();
            var reported = new List<float>();
            // Half of App.exe is on disk, so the resumed download should end in Success.
            Assert.Equal(new[] { AppDownloadResult.Downloading, AppDownloadResult.Success }, Download(File.ReadAllBytes(AppExe).Take((int)Size / 2).ToArray(), reported));
            // Resuming counts the bytes already on disk, so the first progress is about one half,
            // e.g. 0.5, and the last is exactly 1.
            Assert.True(reported.Count > 3 && reported[0] >= 0.45f && reported.Last() == 1f, string.Join(" ", reported));
            // Each pair of neighbouring reports must hold b >= a.
            Assert.True(reported.Zip(reported.Skip(1), (a, b) => b >= a).All(up => up), string.Join(" ", reported));
        }

        [Fact]
        public void DownloadOfWrongSizeOrHashIsRefusedAndADamagedOrOversizedFileIsDiscarded()
        {
            Launcher();
            var refused = new[] { AppDownloadResult.Downloading, AppDownloadResult.NotMatchFile, AppDownloadResult.Failed };
            var fetched = new[] { AppDownloadResult.Downloading, AppDownloadResult.Success };
            // A full-size file of zeros has the right length but the wrong hash. It is downloaded
            // again from the start, and the result equals App.exe.
            Assert.Equal(fetched, Download(new byte[Size]));       // whole size, wrong hash: fetched again from the start
            Assert.True(File.ReadAllBytes(Download("DemoStudio")).SequenceEqual(File.ReadAllBytes(AppExe)));
            // Zeros for half the size get resumed, and the whole file then fails its check with
            // NotMatchFile and Failed. The file is left at full size.
            Assert.Equal(refused, Download(new byte[Size / 2]));   // resumed onto wrong bytes
            Assert.Equal(Size, Length(Download("DemoStudio")));
            // A file one byte too long is replaced by a fresh download.
            Assert.Equal(fetched, Download(new byte[Size + 1]));
            Assert.True(File.ReadAllBytes(Download("DemoStudio")).SequenceEqual(File.ReadAllBytes(AppExe)));
            // The downloader alone never installs the app.
            Assert.False(File.Exists(Installed("DemoStudio")));
        }
    }
}
