/*
 * Exercises the launcher scene's my-page, side menu, theme and version views after a login made
 * directly through the API service rather than the login scene. Launcher first sets the locale and
 * picks a server, then logs in and makes sure a user information controller exists holding the
 * member. It then loads the scene through TestSupport and waits until the licence is verified and
 * the dark theme toggle can be reached. Tests read shown text, component values and palette
 * colours. Several change global state such as the locale, PlayerPrefs, the registry, Screen.dpi
 * or the clipboard, and set it back themselves. One test starts the example program as a separate
 * process to read its native window output.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Allavex.Framework.AppVersion;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.uPalette;
using Allavex.VRWARE.Cloud;
using Allavex.VRWARE.Cloud.Launcher;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using uPalette.Generated;
using uPalette.Runtime.Core;
using VRWARE.Cloud.Example;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    public class MyPageTests
    {
        private const string User = "test.user@company.example", Password = "PASSWORD_PLACEHOLDER";

        // The launcher scene after login: the user information controller login keeps across scenes (holding the member the
        // stand-in's login answered), the pool and scene managers kept from Initialize; the scene's licence controller verifies.
        private static void Launcher(StandInServer server = null, string email = null)
        {
            // Set before anything loads so the shown texts are English, as the assertions expect.
            // Tests that switch language set this back at their end.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en-US");
            (server ?? Harness.Server).Use();
            GP_LicenseController.NextVerifyLicenseType = null;
            // TestSupport.Run waits for the asynchronous login and returns the member it produced.
            var member = TestSupport.Run(GP_ApiSelector.Service.Func_LoginAsync(User, Password));
            // Passing another email is how the error test makes the later credit and licence
            // requests fail. Without one, the login's email is kept.
            member.MemberEmail = email ?? member.MemberEmail;
            var info = Harness.Find<GP_UserInformationController>();
            // A controller persists across scenes, so one is built only when no earlier Launcher
            // call in this test left one behind.
            if (info == null)
            {
                // Registered under the same key that the reference below uses, so the controller
                // can load its broadcaster.
                Addressables.RegisterAsset("mypage-user-information", SharedAssets.UserInformation);
                var go = new GameObject("UserInformationController");
                // The object stays inactive while the private reference is set. Unity defers Awake
                // until activation, so the component never starts with that reference empty.
                go.SetActive(false);
                info = go.AddComponent<GP_UserInformationController>()
                    .Set("_userInformationBroadcasterRef", new AssetReferenceT<GP_UserInformationBroadcaster>("mypage-user-information"));
                go.SetActive(true);
            }
            // The cloud licence given here is only the starting value; the scene's own licence
            // controller verifies again afterwards.
            info.Func_InitializeUserInformation(member, new LicenseEntity { LicenseType = "cloud" });
            TestSupport.Launcher(server, licenseType: null);
            // Created only when missing, since a second Launcher call in the same test finds the
            // first manager.
            if (GP_AddressablesSceneManager.Instance == null) new GameObject("AddressablesSceneManager").AddComponent<GP_AddressablesSceneManager>();
            // Waiting for both a verified licence and a reachable DarkToggle means the views are
            // built and uncovered before any test clicks them.
            Assert.True(Harness.RunUntil(() => SharedAssets.LicenseVerify.LastLicenseEntity != null && PointerInput.CanReach(GameObject.Find("DarkToggle"))));
        }

        private static GameObject Root<T>() where T : Component => ((GameObject)Harness.Find<T>().Get("viewRoot"));

        private static T Get<T>(string path) where T : Component => GameObject.Find(path).GetComponent<T>();

        /// <summary>
        /// Resolves a palette entry against the active theme, so the expected colour follows any
        /// theme switch.
        /// </summary>
        private static Color Colour(ColorEntry entry) => PaletteStore.Instance.ColorPalette.GetActiveValue(entry.ToEntryId()).Value;


        [Fact]
        public void CreditPageShowsBalanceAndHistoryAndChargeOpensItsUrl()
        {
            Launcher();
            Assert.True(Harness.Shows("NicknameCredit \"Tester's credits\""));
            var shown = Harness.Show();
            Assert.Contains("UseablePoint \"1250\"", shown);
            Assert.Contains("CreditRow04/Type \"Admin\"", shown);
            Assert.Contains("CreditRow04/Description \"Credit charge by administrator\"", shown);
            Assert.Contains("CreditRow04/Amount \"500\"", shown);
            // Output returns what the click printed. This Assert.Single form requires exactly one
            // of the printed lines to be the OpenURL line.
            Assert.Single(Harness.Output(() => Harness.Command("click ChargeButton")).Split('\n'), "[OpenURL] https://www.vrware.example/mypage/credit");
        }

        [Fact]
        public void CreditHistoryShowsTheFirstPageOfTwentyOfTheTwentyOneEntries()
        {
            Launcher();
            // Row 20 is the last row of the first page, so the 21st entry's date must not be
            // shown.
            Assert.True(Harness.Shows("CreditRow20/Date \"2025-01-09 12:30:00\""));
            Assert.DoesNotContain("2025-01-08 13:30:00", Harness.Show());
        }

        [Fact]
        public void LicencePageShowsTheCurrentLicenceAndItsHistory()
        {
            Launcher();
            Assert.True(Harness.Shows("LicenseType \"VRWARE Cloud\""));
            var shown = Harness.Show();
            // Counted from today so the D- value holds on any day the test runs. For example, an
            // end date 10 days away gives D-10.
            int left = (new DateTime(2030, 12, 31) - DateTime.Today).Days;
            foreach (var line in new[] { "LicenseGrade \"Grade: enterprise\"", "LicensePeriod \"Period 6 yr \"", $"RemainingDays \"D-{left}\"",
                "StartDate \"2025-01-01\"", "EndDate \"2030-12-31\"", "LicenseRow02/Code \"CLOUD-STD-0002\"", "LicenseRow02/Start \"2024.01.01\"",
                "LicenseRow02/End \"2024.12.31\"", "LicenseRow01/Usage \"50\"" })
                Assert.Contains(line, shown);
            // With an end date years away, no expiring notice is shown.
            Assert.DoesNotContain("ExpiringSoon", shown);
        }

        [Fact]
        public void ALicenceEndingWithinThirtyDaysShowsItsDDayAndExpiringSoon()
        {
            // Changed serves an edited copy of the data: the first user's current licence ends 10
            // days from today, which is inside the 30-day window.
            using var server = StandInServer.Changed(("users.json", users => users[0]["license"]["currentLicense"]["endDate"] = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd")));
            Launcher(server);
            Assert.True(Harness.Shows("RemainingDays \"D-10\""));
            Assert.Contains("ExpiringSoon \"Expires in 10 days\"", Harness.Show());
        }

        [Fact]
        public void FailedRequestsShowTheErrorStateOfBothPages()
        {
            // An email the server does not know makes both my-page requests fail, so neither page
            // shows its normal content.
            Launcher(email: "nobody@company.example");
            Assert.True(Harness.Shows("CreditError \"Could not load the credit history.\""));
            Assert.True(Harness.Shows("LicenseError \"Could not load the licence information.\""));
            Assert.DoesNotContain("UseablePoint", Harness.Show());
        }

        [Fact]
        public void SideMenuSwitchesLanguageAndAppInfoVersion()
        {
            Launcher();
            // The observer's private event is reached through Get, so a listener can see that the
            // version toggle fires a new apps request.
            var appsResponse = (GP_AppsResponseEvent)Harness.Find<GP_AppInfoObserver>().Get("appsResponseEvent");
            bool fetched = false;
            Action<APIResponse<AppData[]>> listener = _ => fetched = true;
            // Waits for the licence page first so the scene has settled before the listener is
            // registered.
            Assert.True(Harness.Shows("LicenseType \"VRWARE Cloud\""));
            appsResponse.Func_RegisterListener(listener);
            try
            {
                Harness.Command("toggle AppInfoVer2Toggle");
                Assert.True(Harness.RunUntil(() => fetched));
            }
            finally { appsResponse.Func_UnregisterListener(listener); }

            // Switching to Korean changes the selected locale and the texts on both pages. The
            // last line restores en-US for later tests.
            Harness.Command("toggle KoreanToggle");
            Assert.Equal("ko-KR", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.True(Harness.Shows("NicknameCredit \"Tester님의 보유 크레딧\"") && Harness.Shows("LicenseGrade \"등급: enterprise\""));
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en-US");
        }

        [Fact]
        public void WindowTitleAndIconAreSetAtStartAndTheTitleAgainWithTheLocale()
        {
            // The user32 stand-in prints to the native output: read it from the example started as the program is.
            Harness.Server.Use();
            // The native output is only readable from outside, so the built example runs as its
            // own process with stdin and stdout redirected.
            var start = new ProcessStartInfo(Path.Combine(Harness.Root, "example/bin/Debug/net48/VRWARE.Cloud.Example.exe"))
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // The child gets the same URL map, so it talks to this test's server. It also gets a
            // fresh data directory, so it starts without saved settings.
            start.EnvironmentVariables["VRWARE_URL_MAP"] = UnityWebRequest.UrlMap;
            start.EnvironmentVariables["VRWARE_DATA_DIR"] = Path.Combine(Path.GetTempPath(), "vrware-title-" + Guid.NewGuid().ToString("N"));
            using var example = Process.Start(start);
            // The script waits, logs in with the quick button, waits, switches to Korean and waits
            // again. Closing stdin afterwards ends the script.
            example.StandardInput.Write("wait 5000\nclick AllGroupLoginButton\nwait 8000\ntoggle KoreanToggle\nwait 1000\n");
            example.StandardInput.Close();
            // Reading to the end before WaitForExit avoids a deadlock when a full output pipe
            // would block the child.
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Assert.Contains("[user32] minimum size 1106x732", output);
            Assert.Contains("[user32] SetIcon 256x256", output);
            // The production flavour has no " (Closed)" or " (Internal)" suffix, in either language.
            Assert.Equal(2, output.Split('\n').Count(l => l == "[user32] SetWindowText \"VRWARE Cloud\""));
            Assert.DoesNotContain(output.Split('\n'), l => l.Contains("SetWindowText") && l.Contains("("));
        }

        [Fact]
        public void CanvasScaleFollowsTheDisplayDpiAndTheMultiplierSlider()
        {
            Launcher();
            float raised = 0;
            Action<float> listener = scale => raised = scale;
            // The listener records the last scale that DpiChanged raised.
            LauncherScenes.DpiChanged.Func_RegisterListener(listener);
            var scaler = Get<CanvasScaler>("Canvas");
            try
            {
                // At the default of 96 dpi the canvas scale is 1.
                Assert.Equal(1f, scaler.scaleFactor);
                Screen.dpi = 144;
                // 144 / 96 = 1.5, so both the event and the scaler must reach 1.5.
                Assert.True(Harness.RunUntil(() => raised == 1.5f && scaler.scaleFactor == 1.5f));
                Harness.Command("slide ScaleSlider 150");
                // The slider at 150 multiplies the scale by 1.5, giving 1.5 × 1.5 = 2.25. The
                // float is compared within a tolerance.
                Assert.True(Harness.RunUntil(() => Math.Abs(scaler.scaleFactor - 2.25f) < 0.001f));
                // The text shows the slider's multiplier, 1.5, not the resulting 2.25.
                Assert.Contains("ScaleText \"화면 크기: 1.5\"", Harness.Show());
            }
            finally
            {
                // Restored in finally so that later tests start at 96 dpi even if an assertion
                // failed.
                Screen.dpi = 96;
                LauncherScenes.DpiChanged.Func_UnregisterListener(listener);
            }
        }

        [Fact]
        public void VersionLabelShowsVersionOsAndFlavourAndFiveClicksCopyTheBuildJson()
        {
            Launcher();
            Assert.True(Harness.Shows("VersionText \"1.0.0 ( Windows_Prod )\""));
            // Emptied so that any copy can be detected.
            GUIUtility.systemCopyBuffer = "";
            // Four clicks and 30 further frames must not copy anything; only the fifth click
            // copies.
            for (int i = 0; i < 4; i++) Harness.Command("click VersionButton");
            Harness.Frames(30);
            Assert.Equal("", GUIUtility.systemCopyBuffer);
            Harness.Command("click VersionButton");
            Assert.True(Harness.RunUntil(() => GUIUtility.systemCopyBuffer != ""));
            var json = JObject.Parse(GUIUtility.systemCopyBuffer);
            Assert.Equal(("1.0.0", "Windows_42_2025-01-28", "Production"), ((string)json["version"], (string)json["build"], (string)json["type"]));
            Assert.Equal("6dd50c1ed14c393364fefee2fb80e04f", (string)json["remoteHash"]);
            // With the server reachable, the local and remote catalog hashes agree.
            Assert.Equal((string)json["localHash"], (string)json["remoteHash"]);

            // With the catalog hashes asked for and the remote one unreachable, the label takes its error form.
            var closed = new StandInServer();
            // A server disposed right after creation refuses connections, and Use sends the
            // following requests to it.
            closed.Dispose();
            closed.Use();
            // Set returns the component, so the view initializes again with the flag on.
            Harness.Find<GP_DetailAppVersionView>().Set("_useAddressablesHash", true).Func_InitializeView();
            Assert.True(Harness.Shows("VersionText \"1.0.0 ( Windows_Prod_ERR )\""));
        }

        [Fact]
        public void TheBuildFlavourNoticeKeptAcrossScenesStaysWhenTheLauncherLoadsAgain()
        {
            Launcher();
            var kept = Harness.Find<GP_NotifyAppVersionView>();
            Launcher();
            // Unity's null check: the view kept from the first load must not be destroyed by the
            // second.
            Assert.True(kept != null);
            // Objects awaiting destruction are filtered out, and exactly one view must remain.
            Assert.Single(Resources.FindObjectsOfTypeAll<GP_NotifyAppVersionView>().Where(view => view != null));
        }

        [Fact]
        public void ThemeTogglesSwitchThePaletteAndItsComponentsFollowByState()
        {
            // With no saved theme, the scene starts in Light.
            PlayerPrefs.DeleteKey("USER_COLOR_THEME");
            Launcher();
            var cloud = GameObject.Find("CloudButton");
            var korean = Get<Image>("KoreanToggle");
            Assert.Equal(ColorTheme.Light.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
            Harness.Command("toggle DarkToggle");
            Assert.Equal(ColorTheme.Dark.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
            Assert.Contains("DarkToggle [on]", Harness.Show());
            Assert.Contains("LightToggle [off]", Harness.Show());
            // The title's underlay colour follows the Primary_Reversal entry of the active
            // palette.
            Assert.Equal(Colour(ColorEntry.Primary_Reversal), Get<TMP_Text>("MyPageTitle").fontSharedMaterial.GetColor("_UnderlayColor"));
            Assert.Equal(new Color32(0x56, 0x64, 0xFF, 255), (Color32)Get<Image>("TopBarAccent").color);
            PointerInput.Hover(cloud);
            // Hovering the cloud button gives it the Highlighted colour.
            Assert.Equal(Colour(ColorEntry.Highlighted), cloud.GetComponent<Image>().color);
            // A toggle that is on keeps its Selected colour under the pointer; one that is off takes the state colour.
            PointerInput.Hover(korean.gameObject);
            Assert.Equal(Colour(ColorEntry.Highlighted), korean.color);
            PointerInput.Hover(GameObject.Find("EnglishToggle"));
            Assert.Equal(Colour(ColorEntry.Normal), korean.color);
            Assert.Equal(Colour(ColorEntry.Selected), Get<Image>("EnglishToggle").color);
            Harness.Command("toggle KoreanToggle");
            // After the switch, Korean shows as selected and English as normal.
            Assert.Equal((Colour(ColorEntry.Selected), Colour(ColorEntry.Normal)), (korean.color, Get<Image>("EnglishToggle").color));
            Harness.Command("toggle LightToggle");
            Assert.Equal(ColorTheme.Light.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
            Assert.Equal(new Color32(0x1E, 0x6F, 0xFF, 255), (Color32)korean.color);
            // The toggle above switched to Korean, so en-US is restored for later tests.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en-US");
        }

        [Fact]
        public void TheSavedThemeComesBackAtStart()
        {
            PlayerPrefs.DeleteKey("USER_COLOR_THEME");
            Launcher();
            Harness.Command("toggle DarkToggle");
            // The chosen theme is saved to PlayerPrefs under USER_COLOR_THEME.
            Assert.Equal(ColorTheme.Dark.ToThemeId(), PlayerPrefs.GetString("USER_COLOR_THEME"));
            // Forcing Light here means the next Launcher must bring Dark back from the saved
            // value.
            PaletteStore.Instance.ColorPalette.SetActiveTheme(ColorTheme.Light.ToThemeId());
            Launcher();
            Assert.Equal(ColorTheme.Dark.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
            Assert.Contains("DarkToggle [on]", Harness.Show());
            // With the saved value removed, a start falls back to Light.
            PlayerPrefs.DeleteKey("USER_COLOR_THEME");
            Launcher();
            Assert.Equal(ColorTheme.Light.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
        }

        [Fact]
        public void TheSystemThemeFollowsAppsUseLightThemeInTheRegistry()
        {
            const string path = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
            Launcher();
            var side = Harness.Find<GP_SideController>();
            try
            {
                // AppsUseLightTheme 0 selects dark and 1 selects light; Func_SetSystemTheme reads
                // the value each time it is called.
                using (var key = Registry.CurrentUser.CreateSubKey(path)) key.SetValue("AppsUseLightTheme", 0, RegistryValueKind.DWord);
                side.Func_SetSystemTheme();
                Assert.Equal(ColorTheme.Dark.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
                using (var key = Registry.CurrentUser.CreateSubKey(path)) key.SetValue("AppsUseLightTheme", 1, RegistryValueKind.DWord);
                side.Func_SetSystemTheme();
                Assert.Equal(ColorTheme.Light.ToThemeId(), PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id);
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when the key is absent. The theme
                // that Func_SetSystemTheme saved is cleared as well.
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
                PlayerPrefs.DeleteKey("USER_COLOR_THEME");
            }
        }

        [Fact]
        public void MetatreePanelGreetsTheUserAndOpensItsLinksAndShortcuts()
        {
            Launcher();
            Harness.Find<GP_TempMetatreeView>().Func_ShowView(0);   // as a licence validator's event does
            var shown = Harness.Show();
            Assert.Contains("Welcome \"Welcome, Test User!\"", shown);
            Assert.Contains("Start \"Test User, where do you start today?\"", shown);
            // The preview is hidden, with alpha 0.
            Assert.Equal(0, Get<CanvasGroup>("MetatreePreview").alpha);
            Assert.Contains("[OpenURL] https://www.metatree.example", Harness.Output(() => Harness.Command("click MetatreeButton")));
            Harness.Command("click Metatree365Button");
            // The 365 shortcut queues vrware365 to be verified by the next launcher scene.
            Assert.Equal("vrware365", GP_LicenseController.NextVerifyLicenseType);
        }
    }
}
