/*
 * Tests the discovery panels: related products, use cases, manuals, ad carousels and the special
 * item. Each test loads the launcher scene after the licence result, sometimes with a
 * StandInServer serving edited metadata JSON. It then reads the views' private item lists and
 * fields and checks `show` output and [OpenURL] lines. Locale switches show that texts and links
 * follow the selected locale and fall back to en-US.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allavex.VRWARE.Cloud.Launcher;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using VRWARE.Cloud.Example;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    public class DiscoveryTests
    {
        // The launcher scene after login: the pool manager kept from Initialize, then the licence result
        // GP_LicenseController raises with the stand-in's answer (refused, requested type echoed).
        private static void Launcher(StandInServer server = null, string licenseType = "cloud", bool wait = true)
        {
            Harness.Start("#999_SwitchScene");   // the last test's scene ends before the locale changes back
            // Sets en-US before launching, because an earlier test may have left ko-KR.
            Locale("en-US");
            TestSupport.Launcher(server, licenseType);
            // With wait false the caller can check that nothing was fetched.
            if (wait) Assert.True(Harness.Shows("Launcher guide") && Harness.Shows("Classroom package"));
        }

        private static void Locale(string code) => LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(code);

        /// <summary>
        /// Reads a view's private list of created items; the cast fails if the field holds another
        /// list type.
        /// </summary>
        private static List<T> Items<T>(object view, string field) => (List<T>)view.Get(field);

        private static GP_AdsItem Ad(string name) => GameObject.Find(name).GetComponent<GP_AdsItem>();


        /// <summary>
        /// Asserting the click result makes a click that hits nothing fail right there.
        /// </summary>
        private static void Click(Component c, string child) => Assert.True(PointerInput.Click(c.transform.Find(child).gameObject));

        private const string Metadata = "storage/client/production/metadata/";

        [Fact]
        public void TheObserversFetchAfterTheLicenceResultAndThePanelsDrawIt()
        {
            Launcher();
            var shown = Harness.Show();
            Assert.Contains("\"Demo Studio with lesson content.\"", shown);
            Assert.Contains("\"Authoring tools\"", shown);
            Assert.Contains("\"Demo Viewer guide\"", shown);
            Assert.Contains("ComingSoon \"Coming soon\"", shown);
            var discovery = Harness.Find<GP_DiscoveryView>();
            // Two use-case items are built from the served data.
            Assert.Equal(2, Items<GP_UseCasesItem>(discovery, "_createdUseCasesItems").Count);
            var card = Items<GP_RelatedProductItem>(discovery, "_createdRelatedProductItems")[1];
            // The second product card's background uses the colour given in its data.
            Assert.Equal(new Color32(0x2F, 0xA3, 0x7C, 0xFF), (Color32)((Image)card.Get("_thumbnailBackground")).color);
            // The thumbnail sprite loads asynchronously, so the test waits for it.
            Assert.True(Harness.RunUntil(() => ((Image)card.Get("_thumbnailImage")).sprite != null));
            var manuals = Items<GP_ManualsItem>(Harness.Find<GP_ManualView>(), "_createdManualsItems");
            Assert.True(Harness.RunUntil(() => ((Image)manuals[0].Get("_manualIconImage")).sprite != null));
            // The manual icon's sprite uses the texture packer's atlas as its texture, not a
            // texture of its own.
            Assert.Same(((Allavex.Framework.Core.Optimization.GP_GridTexturePacker)manuals[0].Get("_texturePacker")).AtlasTexture,
                ((Image)manuals[0].Get("_manualIconImage")).sprite.texture);
            // The third manual's button is not interactable.
            Assert.False(((Button)manuals[2].Get("_manualButton")).interactable);
            // MainAd gets one page toggle for each of its two ads.
            Assert.Equal(2, Ad("MainAd").GetComponentsInChildren<Toggle>().Count(t => t.transform.parent.name == "PageToggles"));
        }

        [Fact]
        public void ALicenceResultOfAnotherTypeFetchesNothing()
        {
            // A licence result of type vrware365 makes the observers fetch nothing; the panels'
            // texts do not appear within 1.5 seconds.
            Launcher(licenseType: "vrware365", wait: false);
            Assert.False(Harness.Shows("Launcher guide", 1500));
            Assert.DoesNotContain("Classroom package", Harness.Show());
        }

        [Fact]
        public void ClickingACardAnAdOrAManualOpensItsUrlOfTheSelectedLocale()
        {
            Launcher();
            Locale("ko-KR");
            // A locale switch after loading redraws the panels in ko-KR.
            Assert.True(Harness.Shows("교실 패키지"));
            var discovery = Harness.Find<GP_DiscoveryView>();
            // Waits until the ads are loaded so the ad button has a URL to open.
            Assert.True(Harness.RunUntil(() => (bool)Ad("MainAd").Get("_isLoadAds")));
            var output = Harness.Output(() =>
            {
                Click(Items<GP_RelatedProductItem>(discovery, "_createdRelatedProductItems")[2], "ViewButton");
                Click(Items<GP_UseCasesItem>(discovery, "_createdUseCasesItems")[1], "CaseButton");
                Click(Ad("MainAd"), "AdButton");
                Click(Items<GP_ManualsItem>(Harness.Find<GP_ManualView>(), "_createdManualsItems")[1], "ButtonUI/OpenButton");
            });
            // The URLs must come out in the order of the clicks; Substring(10) removes the
            // 10-character prefix "[OpenURL] ".
            Assert.Equal(new[] { "https://www.vrware.example/ko/products/software", "https://www.vrware.example/ko/cases/museum",
                "https://www.vrware.example/ko/news/1", "https://www.vrware.example/ko/manual/studio" },
                output.Split('\n').Where(l => l.StartsWith("[OpenURL] ")).Select(l => l.Substring(10).Trim()));
        }

        [Fact]
        public void ATextOrUrlMissingInTheLocaleFallsBackToEnUs()
        {
            // Removes the ko-KR entries from the first product's title and url, leaving other
            // locales.
            using var server = StandInServer.Changed((Metadata + "related_product.json", j => { foreach (var k in new[] { "title", "url" }) ((JObject)j["data"][0][k]).Remove("ko-KR"); }));
            Launcher(server);
            Locale("ko-KR");
            Assert.True(Harness.Shows("저작 도구"));
            // The first product falls back to its en-US title while the others show ko-KR.
            Assert.Contains("\"Classroom package\"", Harness.Show());
            var output = Harness.Output(() => Click(Items<GP_RelatedProductItem>(Harness.Find<GP_DiscoveryView>(), "_createdRelatedProductItems")[0], "ViewButton"));
            Assert.Contains("[OpenURL] https://www.vrware.example/en/products/package", output);
        }

        [Fact]
        public void AManualWhoseUrlIsNotHttpIsOnlyLogged()
        {
            // The first manual gets a file URL, in en-US only.
            using var server = StandInServer.Changed((Metadata + "manuals.json", j => j["data"][0]["url"] = new JObject { ["en-US"] = "file:///C:/Manuals/launcher.pdf" }));
            Launcher(server);
            var output = Harness.Output(() => Click(Items<GP_ManualsItem>(Harness.Find<GP_ManualView>(), "_createdManualsItems")[0], "ButtonUI/OpenButton"));
            Assert.DoesNotContain("[OpenURL]", output);
            // Instead of an [OpenURL] line, only a log containing this text appears.
            Assert.Contains("URL이 아님", output);
        }

        [Fact]
        public void TheCarouselPagesByToggleAutoAdvancePausesOnHoverAndPagesByHorizontalDrag()
        {
            Launcher();
            var ad = Ad("MainAd");
            // Shortens the private auto-page delay to 0.4 seconds so advancing happens quickly.
            ad.Set("_autoPageDelay", 0.4f);
            // Auto-advance moves from page 0 to page 1, and the wait lasts until loading has
            // finished.
            Assert.True(Harness.RunUntil(() => (int)ad.Get("_currentIndex") == 1 && (bool)ad.Get("_isLoadAds")));
            var toggles = ad.transform.Find("PageToggles").GetComponentsInChildren<Toggle>();
            Assert.True(toggles[1].isOn && !toggles[0].isOn);

            Harness.Command("hover MainAd/AdButton");
            Harness.Frames(1);
            var paused = (int)ad.Get("_currentIndex");
            // About 1.2 seconds, three delays, pass while hovering, and the page must not change.
            Harness.RunUntil(() => false, 1200);
            Assert.Equal(paused, (int)ad.Get("_currentIndex"));

            // Clicking the first toggle selects page 0.
            Assert.True(PointerInput.Click(toggles[0].gameObject));
            Assert.True(Harness.RunUntil(() => (bool)ad.Get("_isLoadAds")));
            Assert.Equal(0, (int)ad.Get("_currentIndex"));
            // A negative horizontal drag of 200 goes to the next page at once.
            Harness.Command("drag MainAd -200");
            Assert.Equal(1, (int)ad.Get("_currentIndex"));
            Assert.True(Harness.RunUntil(() => (bool)ad.Get("_isLoadAds")));
            // The opposite drag goes back to page 0.
            Harness.Command("drag MainAd 200");
            Assert.Equal(0, (int)ad.Get("_currentIndex"));
        }

        [Fact]
        public void AMostlyVerticalDragDoesNotChangeThePage()
        {
            Launcher();
            var ad = Ad("MainAd");
            // Hovering pauses auto-advance, so page 0 can only change by a drag.
            Harness.Command("hover MainAd");
            Assert.True(Harness.RunUntil(() => (bool)ad.Get("_isLoadAds")));
            // Both drags move more vertically than horizontally, so neither turns the page.
            Harness.Command("drag MainAd -100 120");
            Harness.Command("drag MainAd 100 -120");
            Assert.Equal(0, (int)ad.Get("_currentIndex"));
            Assert.True((bool)ad.Get("_isLoadAds"));
        }

        [Fact]
        public void AGroupWithOneAdNeitherTogglesNorAutoAdvances()
        {
            Launcher();
            // Set returns the item, so the short 0.1-second delay is set inline.
            var ad = Ad("SubAd").Set("_autoPageDelay", 0.1f);
            Assert.True(Harness.RunUntil(() => (bool)ad.Get("_isLoadAds")));
            // Time of the last page change; with one ad it must stay the same through six delays.
            var since = (float)ad.Get("_lastPageChangedRealTime");
            Harness.RunUntil(() => false, 600);
            Assert.Equal(since, (float)ad.Get("_lastPageChangedRealTime"));
            Assert.Empty(ad.transform.Find("PageToggles").GetComponentsInChildren<Toggle>());
        }

        [Fact]
        public void TheRefreshKeyFetchesAgainAndRedraws()
        {
            // With no changes this still gives the server its own data copy, so later edits do not
            // touch the shared data.
            using var server = StandInServer.Changed();
            Launcher(server);
            // The edits are made after launching and take effect only through the F5 fetch.
            StandInServer.Change(server.DataDir, Metadata + "related_product.json", j => j["data"][0]["title"]["en-US"] = "New package");
            StandInServer.Change(server.DataDir, Metadata + "manuals.json", j => j["data"][0]["title"]["en-US"] = "New guide");
            Keyboard.Press(Key.F5);
            Assert.True(Harness.Shows("New package") && Harness.Shows("New guide"));
            // After the redraw there are still three product items.
            Assert.Equal(3, Items<GP_RelatedProductItem>(Harness.Find<GP_DiscoveryView>(), "_createdRelatedProductItems").Count);
        }

        [Fact]
        public void AManualIconThatFailedShowsWhenItsItemIsUsedAgain()
        {
            const string images = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/client/production/images/";
            // Every manual's icon address points to a missing image, so all icon images stay
            // hidden.
            using var server = StandInServer.Changed((Metadata + "manuals.json", j => { foreach (var m in j["data"]) m["icon_url"] = images + "missing.png"; }));
            Launcher(server);
            var manuals = Items<GP_ManualsItem>(Harness.Find<GP_ManualView>(), "_createdManualsItems");
            // True when exactly three manual items exist and every icon image's active state
            // equals shown.
            bool IconsShown(bool shown) => manuals.Count == 3 && manuals.All(m => ((Image)m.Get("_manualIconImage")).gameObject.activeSelf == shown);
            Assert.True(Harness.RunUntil(() => IconsShown(false)));
            StandInServer.Change(server.DataDir, Metadata + "manuals.json", j => { foreach (var m in j["data"]) m["icon_url"] = images + "icon.png"; });
            // After F5 the same items load working icons and must show them.
            Keyboard.Press(Key.F5);
            Assert.True(Harness.RunUntil(() => IconsShown(true)));
        }

        [Fact]
        public void TheSpecialItemLinksAndTiltsWithThePointerThenEasesBack()
        {
            Launcher();
            // The special item's link button opens the cloud page.
            Assert.Contains("[OpenURL] https://www.vrware.example/en/cloud", Harness.Output(() => Harness.Command("click LinkButton")));
            var card = GameObject.Find("SpecialItem").transform.Find("Card");
            // Hovering at offset (20, 10) tilts the card to -2 degrees on x, which eulerAngles
            // shows as 358, and 4 degrees on y.
            PointerInput.Hover(card.gameObject, new Vector2(20, 10));
            var tilt = card.localRotation.eulerAngles;
            Assert.Equal(358f, tilt.x, 1);
            Assert.Equal(4f, tilt.y, 1);
            // Nothing is awaited; about 1.5 seconds of frames let the tilt ease back.
            Harness.RunUntil(() => false, 1500);
            var back = card.localRotation.eulerAngles;
            // An angle near 0 may read as just under 360, so both ends count as level.
            Assert.True(Math.Min(back.x, 360 - back.x) < 0.1f && Math.Min(back.y, 360 - back.y) < 0.1f, back.ToString());
        }
    }
}
