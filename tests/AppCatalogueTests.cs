/*
 * Tests the app catalogue of the launcher scene from start to finish. Each test starts the scene
 * through TestSupport.Launcher against a StandInServer, which may serve an edited Apps.json and
 * may come with a prepared usage file. The test then drives frames, clicks and key commands
 * through Harness and checks the items' private fields and the text that `show` prints. Registry
 * key names in Apps.json get a suffix for this run, and the registry entries the tests create use
 * the same suffix. Tests that change the registry, a temp folder or the locale undo those changes
 * in finally blocks, because all tests share one player and run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Allavex.Framework.Core;
using Allavex.VRWARE.Cloud.Launcher;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using VRWARE.Cloud.Example;
using Xunit;
using static VRWARE.Cloud.Launcher.Tests.TestSupport;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace VRWARE.Cloud.Launcher.Tests
{
    public class AppCatalogueTests
    {
        /// <summary>
        /// Uninstall entries are created here; this prefix plus an app id plus Suffix gives the key
        /// name that the edited Apps.json refers to.
        /// </summary>
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Eight hex characters of a fresh GUID, fixed once per run by the static field, so the
        /// keys a test writes and the keys Apps.json names use the same ending.
        /// </summary>
        private static readonly string Suffix = "_t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // A server whose Apps.json names registry keys of this test run only (other runs may install the real ones).
        private static StandInServer Server(Action<JToken> edit = null) => StandInServer.Changed(("storage/client/production/metadata/Apps.json", apps =>
        {
            // Appends Suffix to every registry.key of every platform entry of every app; a served
            // key K becomes K + Suffix, which is exactly what the tests create under Uninstall.
            foreach (JValue key in apps.SelectTokens("data[*].platform_details[*].registry.key")) key.Value = (string)key + Suffix;
            // The optional edit runs after the suffixing, on the same parsed document, before
            // StandInServer.Changed writes it back to the server's private data copy.
            edit?.Invoke(apps);
        }));

        // The launcher scene after the licence result, with the usage file given.
        private static void Launcher(StandInServer server = null, string usage = null)
        {
            // Starts from no usage file so launches that an earlier test recorded do not carry
            // over; deleting a file that is absent raises no error.
            File.Delete(Path.Combine(GP_Utility.DataPath, "AppUsageTrackingInfo.json"));
            // Written before the scene starts, so the launcher reads this usage on load.
            if (usage != null) File.WriteAllText(Path.Combine(GP_Utility.DataPath, "AppUsageTrackingInfo.json"), usage);
            TestSupport.Launcher(server);
            // The DemoMobile card appearing marks the catalogue as drawn; RunUntil gives up after
            // its default of 15 seconds.
            Assert.True(Harness.RunUntil(() => Item<GP_AppDataCardItem>("DemoMobile") != null));
        }

        /// <summary>
        /// Five more frames run inside the capture, so output the action produces a few frames
        /// later is still collected.
        /// </summary>
        private static string Output(Action action) => Harness.Output(() => { action(); Harness.Frames(5); });

        private static string Usage() => File.ReadAllText(Path.Combine(GP_Utility.DataPath, "AppUsageTrackingInfo.json"));

        [Fact]
        public void CatalogueShowsEachWindowsAppStateFromRegistryAndExeAndFetchesAgainOnRefreshAndLocale()
        {
            // The suffix makes the install folder unique to this run; the finally block deletes it
            // together with the registry keys.
            string dir = Path.Combine(Path.GetTempPath(), "vrware-apps" + Suffix);
            Directory.CreateDirectory(dir);
            // The overwrite flag lets the copy replace a file left by an earlier run with the same
            // folder.
            File.Copy(Path.Combine(Harness.Root, "stubs/App/bin/Debug/net48/App.exe"), Path.Combine(dir, "DemoStudio.exe"), true);   // as served: Latest
            File.WriteAllText(Path.Combine(dir, "DemoViewer.exe"), "");   // External: any exe
            foreach (var app in new[] { "DemoStudio", "DemoViewer" })
                using (var key = Registry.CurrentUser.CreateSubKey(Uninstall + app + Suffix)) key.SetValue("InstallLocation", dir);
            try
            {
                using var server = Server();
                Launcher(server);
                // Waits because the state check finishes after the card is first drawn;
                // DemoStudio's exe matches what is served, so it shows Launch.
                Assert.True(Harness.RunUntil(() => Shown(Item("DemoStudio"), "_launchButton")));
                Assert.True(Shown(Item("DemoViewer"), "_launchButton"));
                // DemoLink has no registry key in this run, so it shows Install.
                Assert.True(Shown(Item("DemoLink"), "_installButton"));
                Assert.True(Shown(Item<GP_AppDataShortcutItem>("DemoStudio"), "_launchButton"));
                // The launcher's own entry never becomes a catalogue item.
                Assert.Null(Item("VRWARECloudLauncher"));

                // Appending bytes changes the exe on disk; after F5 makes the catalogue check
                // again, DemoStudio shows Update instead of Launch.
                File.AppendAllText(Path.Combine(dir, "DemoStudio.exe"), "changed");
                Harness.Command("key F5");
                Assert.True(Harness.RunUntil(() => Shown(Item("DemoStudio"), "_updateButton")));

                // Changing the locale makes the catalogue fetch and draw again, so the ko-KR
                // display name appears.
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("ko-KR");
                Assert.True(Harness.Shows("\"데모 스튜디오\""));
            }
            finally
            {
                // Restores en-US even after a failure, because later tests look for English text.
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en-US");
                // Passing false means a key that is already gone raises no error.
                foreach (var app in new[] { "DemoStudio", "DemoViewer" }) Registry.CurrentUser.DeleteSubKeyTree(Uninstall + app + Suffix, false);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CategoryToggleShowsOnlyItsAppsAndSectionToggleHidesItsSection()
        {
            Launcher();
            // Reachability by pointer rather than the active flag, so an item that is filtered out
            // or covered counts as unreachable.
            bool Reach(string id) => PointerInput.CanReach(Item(id).gameObject);
            Harness.Command("toggle EducationCategory");
            Assert.True(Reach("DemoStudio") && Reach("DemoWeb") && Reach("DemoMobile"));
            Assert.False(Reach("DemoLink"));
            Harness.Command("key F5");   // a redraw keeps the chosen category
            // Sixty frames let the F5 redraw begin before the wait below checks the result.
            Harness.Frames(60);
            // Waits for DemoLink to exist again after the redraw and still be filtered out, with
            // DemoStudio still reachable.
            Assert.True(Harness.RunUntil(() => Item("DemoLink") != null && !Reach("DemoLink") && Reach("DemoStudio")));
            Harness.Command("toggle ToolCategory");
            Assert.True(Reach("DemoLink"));
            Assert.False(Reach("DemoStudio"));
            Harness.Command("toggle AllCategory");
            Assert.True(Reach("DemoStudio") && Reach("DemoLink"));

            // The section toggle hides the list item of the cloud section, while the card of the
            // same app (a separate item type) stays reachable.
            Harness.Command("toggle CloudSectionToggle");
            Assert.False(Reach("DemoStudio"));
            Assert.True(PointerInput.CanReach(Item<GP_AppDataCardItem>("DemoStudio").gameObject));
        }

        [Fact]
        public void WebAppOpensAndIsRecordedAndMobileAppOpensItsQRCodeOrStorePage()
        {
            Launcher();
            Assert.True(Harness.RunUntil(() => Shown(Item("DemoWeb"), "_openWebButton")));
            // The list item's web button writes an [OpenURL] line for the app's web address.
            Assert.Contains("[OpenURL] https://web.vrware.example/demo-web", Output(() => Click(Item("DemoWeb"), "_openWebButton")));
            // Opening the web app records DemoWeb in the usage file.
            Assert.Contains("\"DemoWeb\"", Usage());

            const string play = "https://play.google.example/store/apps/details?id=example.demomobile";
            // On the card item this button opens a QR popup instead of a URL.
            Click(Item<GP_AppDataCardItem>("DemoMobile"), "_downloadMobileAppButton");
            Assert.True(Harness.Shows("QRPopup/Platform \"Android app\""));
            var texture = (Texture2D)((RawImage)Harness.Find<GP_AppQRView>().Get("_qrImage")).texture;
            var pixels = texture.GetPixels32();
            // Drops alpha and lays out RGB byte triples, width times height, which is the form
            // RGBLuminanceSource takes.
            var luminance = new RGBLuminanceSource(pixels.SelectMany(p => new[] { p.r, p.g, p.b }).ToArray(), texture.width, texture.height);
            // HybridBinarizer turns luminance into black and white, and the QR reader must decode
            // the Android store URL from the generated image.
            Assert.Equal(play, new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(luminance))).Text);
            Harness.Command("click QRPopup/CloseButton");
            Assert.DoesNotContain("QRPopup", Harness.Show());

            // The same button on the list item opens the store URL directly.
            Assert.Contains("[OpenURL] " + play, Output(() => Click(Item("DemoMobile"), "_downloadMobileAppButton")));
            var dropdown = (TMP_Dropdown)Item("DemoMobile").Get("_detailPlatformDropdown");
            // Assigning dropdown.value raises its value-changed handler, which opens the iOS store
            // URL for the chosen entry.
            Assert.Contains("[OpenURL] https://apps.apple.example/app/demo-mobile/id000000001", Output(() => dropdown.value = dropdown.options.FindIndex(o => o.text == "iOS")));
        }

        [Fact]
        public void SpecsAndDescriptionPopupsShowTheirTabsAndThumbnailsOrTheNotSupportedPopup()
        {
            Launcher();
            Click(Item("DemoStudio"), "_detailButton");
            Assert.True(Harness.Shows("SpecsPopup/Title \"Demo Studio system requirements\""));
            Assert.Contains("\"Windows 11 64-bit\"", Harness.Show());
            // Finds the visible tab label "Android" whose grandparent is SpecsTabs and clicks the
            // label's parent, the clickable tab itself.
            var androidTab = Resources.FindObjectsOfTypeAll<TMP_Text>().First(t => t.gameObject.activeInHierarchy && t.text == "Android" && t.transform.parent.parent.name == "SpecsTabs");
            PointerInput.Click(androidTab.transform.parent.gameObject);
            Assert.Contains("\"Android 13\"", Harness.Show());
            Assert.DoesNotContain("\"Windows 11 64-bit\"", Harness.Show());
            Harness.Command("click SpecsPopup/CloseButton");
            Assert.DoesNotContain("SpecsPopup", Harness.Show());

            Click(Item("DemoMobile"), "_detailButton");
            // An app without specs gets the not-supported popup instead of SpecsPopup.
            Assert.True(Harness.Shows("\"Demo Mobile has no system requirements to show.\""));
            Harness.Command("click PositiveButton");
            // The popup text leaves after the click only after some frames, so this waits instead
            // of checking once.
            Assert.True(Harness.RunUntil(() => !Harness.Show().Contains("no system requirements")));

            Click(Item<GP_AppDataCardItem>("DemoStudio"), "_descriptionButton");
            Assert.True(Harness.Shows("DescriptionPopup/Description \"Build VR lessons from ready-made scenes and share them with your class.\""));
            var view = Harness.Find<GP_AppDescriptionView>();
            // Demo Studio's description builds exactly two thumbnail toggles.
            Assert.Equal(2, ((System.Collections.IList)view.Get("_createdThumbnailToggles")).Count);
            // The thumbnail texture loads asynchronously, so the test waits for it.
            Assert.True(Harness.RunUntil(() => ((RawImage)view.Get("_thumbnailRawImage")).texture != null));
            Harness.Command("click DescriptionPopup/CloseButton");
            Assert.DoesNotContain("DescriptionPopup", Harness.Show());
        }

        [Fact]
        public void RecentStripListsTheLatestUsedFirstFromTheUsageFile()
        {
            using var server = Server();
            // A date of 0001-01-01 means no such event. Only installed apps are listed, so
            // DemoStudio is left out and DemoMobile comes before DemoWeb.
            Launcher(server, @"{
                ""DemoWeb"": { ""last_install_date"": ""0001-01-01T00:00:00"", ""last_launch_date"": ""2024-01-01T00:00:00"" },
                ""DemoStudio"": { ""last_install_date"": ""2024-05-01T00:00:00"", ""last_launch_date"": ""0001-01-01T00:00:00"" },
                ""DemoMobile"": { ""last_install_date"": ""2024-03-01T00:00:00"", ""last_launch_date"": ""2024-02-01T00:00:00"" } }");
            // Active small shortcut items that hold data, in sibling order, joined with commas,
            // for example "DemoMobile,DemoWeb".
            string Strip() => string.Join(",", Resources.FindObjectsOfTypeAll<GP_AppDataSmallShortcutItem>()
                .Where(i => i.gameObject.activeInHierarchy && i.Get("_appData") != null).OrderBy(i => i.transform.GetSiblingIndex()).Select(i => i.Id));
            // The second argument makes a failing assert report the strip it found.
            Assert.True(Harness.RunUntil(() => Strip() == "DemoMobile,DemoWeb"), Strip());   // DemoStudio is not installed: left out
            // Opening DemoWeb records a launch dated now, later than any date above.
            Click(Item<GP_AppDataSmallShortcutItem>("DemoWeb"), "_openWebButton");
            Harness.Frames(40);
            Harness.Command("key F5");
            // After F5 redraws the strip, the newly launched DemoWeb comes first.
            Assert.True(Harness.RunUntil(() => Strip() == "DemoWeb,DemoMobile"), Strip());
        }

        [Fact]
        public void OneDropdownChoiceOrDetailsClickOpensOnceAfterSeveralStateUpdates()
        {
            Launcher();
            // Each of the two items gets six state updates; the asserts below still require
            // exactly one URL opening per user action.
            for (int i = 0; i < 3; i++) foreach (var id in new[] { "DemoMobile", "DemoStudio" }) Harness.Find<GP_AppView>().Func_UpdateAppItemState(id);
            var dropdown = (TMP_Dropdown)Item("DemoMobile").Get("_detailPlatformDropdown");
            string output = Output(() => dropdown.value = dropdown.options.FindIndex(o => o.text == "Android"));   // the first entry
            // Output splits into lines, and exactly one line may name the Android store host.
            Assert.Single(output.Split('\n').Where(line => line.Contains("play.google.example")));
            output = Output(() => Click(Item("DemoStudio"), "_detailLinkButton"));
            Assert.Single(output.Split('\n').Where(line => line.Contains("vrware.example/apps/demo-studio")));
        }

        // Two app lists in one frame: a pooled card is initialized again while its first thumbnail load is still under way.
        [Fact]
        public void ACardDrawnAgainWhileItsThumbnailLoadsKeepsOneThumbnail()
        {
            // The prefab carries an Animator, so every thumbnail instance can be counted by its
            // Animator below.
            Addressables.RegisterAsset("thumbnails/demo_studio", SceneBuilders.BuildPrefab("DemoStudioThumbnail", root => root.AddComponent<Animator>()));
            // Only the first app, Demo Studio, gets this thumbnail address.
            using var server = Server(apps => apps["data"][0]["thumb_path"] = "thumbnails/demo_studio");
            Launcher(server);
            // Reads the edited Apps.json from the server's data copy, so the raised response
            // matches what the launcher fetched.
            var response = JsonConvert.DeserializeObject<APIResponse<AppData[]>>(File.ReadAllText(Path.Combine(server.DataDir, "storage/client/production/metadata/Apps.json")));
            var appsResponse = (Allavex.VRWARE.Cloud.GP_AppsResponseEvent)Harness.Find<GP_AppController>().Get("_appsResponseEvent");
            appsResponse.Func_Raise(response);
            // Raising twice in one frame initializes a pooled card again before its first
            // thumbnail load has finished.
            appsResponse.Func_Raise(response);
            // The condition is never true, so this just runs frames for about 1.5 seconds.
            Harness.RunUntil(() => false, 1500);
            // Each thumbnail's Animator sits two levels below the item that shows it.
            var cards = Resources.FindObjectsOfTypeAll<Animator>().Where(a => a != null && a.transform.parent != null).Select(a => a.transform.parent.parent.GetComponent<GP_AppDataBaseItem>()).ToList();
            // Two thumbnails in all; with a duplicate this count would be three or more.
            Assert.Equal(2, cards.Count);   // the big card and the card of Demo Studio, one thumbnail each
            Assert.All(cards, card => Assert.True(card.gameObject.activeSelf && card.Id == "DemoStudio"));
            // Both thumbnails belong to different items, so no item holds two.
            Assert.Equal(2, cards.Distinct().Count());
        }

        [Fact]
        public void AppWithAnUnreachableIconStillShows()
        {
            // The fourth app's icon address is mapped to the server's storage, where missing.png
            // does not exist, so the icon request fails.
            using var server = Server(apps => apps["data"][3]["icon_url"] = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/client/production/images/missing.png");
            // The card shows its icon image again once the icon request has ended (no thumbnail): the request's callback has run by then.
            bool iconRequestEnded = false;
            // The launch happens inside the capture, so anything logged while the icon request
            // fails is collected.
            string output = Output(() => { Launcher(server); iconRequestEnded = Harness.RunUntil(() => Shown(Item("DemoWeb"), "_appIconImage")); });
            Assert.True(iconRequestEnded);
            // Rejects an [Exception] line whose stack trace has a frame in a GP_AppData type.
            Assert.DoesNotMatch(@"\[Exception\].*(\n  at .*)*\n  at [^\n]*GP_AppData", output);
            Assert.True(Harness.RunUntil(() => Shown(Item("DemoWeb"), "_openWebButton")));
            // The name text is still filled in after the icon failed.
            Assert.Equal("Demo Web", ((TMP_Text)Item("DemoWeb").Get("_appNameText")).text);
        }
    }
}
