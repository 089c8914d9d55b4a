/*
 * Starts the program in its Initialize or Update scene against a server whose data a test may
 * change, and checks each start-up path. These include the maintenance notice, a version below the
 * minimum forcing the update, and a normal start reaching login. They also include failures to
 * load the service config or the catalog, and the self-update's download, damaged-file,
 * missing-file and not-found popups. The last test checks the launcher window size saved in
 * PlayerPrefs. Tests wait on shown texts or the active scene, and those that change environment
 * variables, the registry or files restore them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Allavex.Framework.Core;
using Allavex.VRWARE.Cloud.Launcher;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    // The Initialize scene's start-up checks and the Update scene's self-update (issue 5), and the launcher's window size (issue 3).
    public class StartupTests
    {
        private const string Required = "A new version of the launcher is required. Please update.";
        /// <summary>
        /// The doubled backslash keeps a literal \n, as Show prints a line break inside a text. The
        /// error message is appended after it.
        /// </summary>
        private const string FailedLoading = "Failed to load the launcher's resources.\\n";
        /// <summary>
        /// Only the fixed start of the question is compared, up to the opening parenthesis.
        /// </summary>
        private const string AskDownload = "A launcher update is available (";
        private const string AskInstall = "Install the update now?";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VRWARECloudLauncher";
        private static string Installer => Path.Combine(GP_Utility.TempPath, "App", "VRWARECloudLauncher_Setup.exe");

        private const string ServiceConfig = "storage/client/production/metadata/service_config.json";

        private static bool InScene(string name) => Harness.RunUntil(() => SceneManager.GetActiveScene().name == name);

        private static void StartUpdate()
        {
            // Deleted first so each update test downloads from scratch rather than resuming an
            // older file.
            File.Delete(Installer);
            // Starts in the Update scene as version 0.9.0, below the required minimum.
            Harness.Start("Update", "0.9.0");
            Assert.True(Harness.Shows(AskDownload));
        }

        [Fact]
        public void MaintenanceShowsTheReasonAndDetailAndConfirmReloads()
        {
            // The edited service config marks maintenance as active.
            using var server = StandInServer.Changed((ServiceConfig, c => c["maintenance"]["is_active"] = true));
            Harness.Start(server: server);
            Assert.True(Harness.Shows("\"Scheduled maintenance\\n\\nThe service is being updated. Please try again later.\""));
            var first = Harness.Find<GP_InitializeController>();
            Harness.Command("click ConfirmButton");
            // A destroyed controller compares equal to null, so this waits for the reload to bring
            // a new Initialize controller.
            Assert.True(Harness.RunUntil(() => first == null && Harness.Find<GP_InitializeController>() != null));
            // The server is unchanged, so the reloaded scene shows the maintenance notice again.
            Assert.True(Harness.Shows("Scheduled maintenance"));
        }

        [Fact]
        public void MaintenanceFallsBackToEnglishWhenTheLocaleHasNoMessage()
        {
            // The second localized message is removed and the locale is set to ko-KR. The notice
            // is then expected in English.
            using var server = StandInServer.Changed((ServiceConfig, c =>
            {
                c["maintenance"]["is_active"] = true;
                ((JArray)c["maintenance"]["localized_messages"]).RemoveAt(1);
            }));
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("ko-KR");
            try
            {
                Harness.Start(server: server);
                Assert.True(Harness.Shows("Scheduled maintenance"));
            }
            finally { LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en-US"); }
        }

        [Fact]
        public void VersionBelowTheMinimumGoesToTheUpdateSceneAndCancelComesBack()
        {
            // 0.9.0 is below the minimum, so the start shows the required-update text.
            Harness.Start(version: "0.9.0");
            Assert.True(Harness.Shows(Required));
            Harness.Command("click ConfirmButton");
            Assert.True(InScene("Update"));
            Assert.True(Harness.Shows(AskDownload));
            // Cancelling returns to Initialize, which checks the version again and shows the same
            // text.
            Harness.Command("click CancelButton");
            Assert.True(InScene("Initialize"));
            Assert.True(Harness.Shows(Required));
        }

        [Fact]
        public void NormalStartLoadsTheLoginScene()
        {
            Harness.Start();
            // GetSceneByName checks that login is loaded without requiring it to be the active
            // scene.
            Assert.True(Harness.RunUntil(() => SceneManager.GetSceneByName("login").isLoaded));
            // A normal start shows no notice.
            Assert.DoesNotContain("NotifyText", Harness.Show());
        }

        [Fact]
        public void UnreachableServiceConfigShowsTheErrorAndQuitEnds()
        {
            var closed = new StandInServer();
            closed.Dispose();
            // A disposed server refuses the connection, and that error is appended to the failure
            // text.
            Harness.Start(server: closed);
            Assert.True(Harness.Shows(FailedLoading + "Cannot connect to destination host"));
            Harness.Command("click QuitButton");
            // Clicking Quit is observed through PlayerLoopHost.QuitRequested.
            Assert.True(PlayerLoopHost.QuitRequested);
        }

        [Fact]
        public void FailingCatalogShowsTheErrorAndConfirmReloads()
        {
            // Works on a copy of the data, so deleting a file leaves the shared data intact.
            string data = StandInServer.CopyData();
            // Without the common catalog, the Addressables load fails as a chained operation.
            File.Delete(Path.Combine(data, "storage/client/production/static-assets/addressables/StandaloneWindows64/common/catalog_common.bin"));
            using var server = new StandInServer(data);
            Harness.Start(server: server);
            Assert.True(Harness.Shows(FailedLoading + "ChainOperation failed because dependent operation failed"));
            var first = Harness.Find<GP_InitializeController>();
            Harness.Command("click ConfirmButton");
            Assert.True(Harness.RunUntil(() => first == null && Harness.Find<GP_InitializeController>() != null));
        }

        [Fact]
        public void SelfUpdateDownloadsRunsTheInstallerAndQuits()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vrware-install-" + Guid.NewGuid().ToString("N"));
            // The install goes to a fresh temp folder passed through the environment variable.
            Environment.SetEnvironmentVariable("VRWARE_INSTALL_DIR", dir);
            try
            {
                StartUpdate();
                Harness.Command("click ConfirmButton");
                Assert.True(Harness.Shows(AskInstall));
                // After the download the progress bar is full.
                Assert.Equal(1f, ((Slider)Harness.Find<GP_UpdateView>().Get("_updateFileDownloadProgressBar")).value);
                Harness.Command("click ConfirmButton");
                Assert.True(PlayerLoopHost.QuitRequested);
                // The installer runs on: read the key again (closing it drops Mono's cached copy) until its values are written.
                object location = null;
                Harness.RunUntil(() => { using var key = Registry.CurrentUser.OpenSubKey(UninstallKey); return (location = key?.GetValue("InstallLocation")) != null; });
                // The installer records the install location as the given folder plus
                // VRWARECloudLauncher.
                Assert.Equal(Path.Combine(dir, "VRWARECloudLauncher"), location);
            }
            finally
            {
                // Clears the variable, the uninstall key and the install folder, even when an
                // assertion failed.
                Environment.SetEnvironmentVariable("VRWARE_INSTALL_DIR", null);
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DamagedDownloadShowsItsPopupAndRetryReloads()
        {
            StartUpdate();
            File.WriteAllBytes(Installer, new byte[100]); // a partial download that went wrong: resumed, it is complete but damaged
            Harness.Command("click ConfirmButton");
            Assert.True(Harness.Shows("The downloaded file is damaged."));
            Harness.Command("click ConfirmButton");
            Assert.True(Harness.Shows(AskDownload));
            // Removed so the damaged file is not resumed by a later test.
            File.Delete(Installer);
        }

        [Fact]
        public void MissingInstallerShowsItsPopupAndRetryReloads()
        {
            StartUpdate();
            Harness.Command("click ConfirmButton");
            Assert.True(Harness.Shows(AskInstall));
            // Deleted between download and install, so the install step finds no file.
            File.Delete(Installer);
            Harness.Command("click ConfirmButton");
            Assert.True(Harness.Shows("The update file could not be found."));
            // A missing installer must not quit the program.
            Assert.False(PlayerLoopHost.QuitRequested);
            Harness.Command("click ConfirmButton");
            Assert.True(Harness.Shows(AskDownload));
        }

        [Fact]
        public void UpdateMetadataWithoutTheLauncherShowsTheNotFoundPopup()
        {
            // With the launcher's entry removed from Apps.json, the update has nothing to
            // download.
            using var server = StandInServer.Changed(("storage/client/production/metadata/Apps.json",
                apps => apps["data"].First(app => (string)app["app_id"] == "VRWARECloudLauncher").Remove()));
            Harness.Start("Update", "0.9.0", server);
            Assert.True(Harness.Shows("The update file could not be found."));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{\"width\":800,\"height\":450}")]
        public void LauncherScreenSavesThreeQuartersOfTheDisplay(string saved)
        {
            // The null case starts with no saved size and the other with 800×450. Both must end at
            // the same size.
            if (saved == null) PlayerPrefs.DeleteKey("SCREEN_SETTING"); else PlayerPrefs.SetString("SCREEN_SETTING", saved);
            Harness.Start();
            // One frame lets the start-up apply the window size.
            Harness.Frames(1);
            // Three quarters of the display: 1440 ÷ 0.75 = 1920 and 810 ÷ 0.75 = 1080.
            Assert.Equal((1440, 810), (Screen.width, Screen.height));
            // The new size replaces any saved value instead of the saved value being used.
            Assert.Equal("{\"width\":1440,\"height\":810}", PlayerPrefs.GetString("SCREEN_SETTING"));
        }
    }
}
