// The launcher scene's my page, side menu and top bar (issue 10): credit and licence pages, side controller with
// shortcuts, theme, language and app-info toggles, window title and icon, UI scale, version label, the uPalette
// theme colours with the palette components, and the Metatree home panel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Allavex.Framework.AppVersion;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.BuildSystem;
using Allavex.Framework.Core.DataFiltering;
using Allavex.Framework.Core.Events;
using Allavex.Framework.Core.UI;
using Allavex.Framework.Core.Variables;
using Allavex.Framework.ThemeSystem;
using Allavex.Framework.uPalette;
using Allavex.VRWARE.Cloud;
using Allavex.VRWARE.Cloud.Launcher;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using uPalette.Generated;
using uPalette.Runtime.Core;
using uPalette.Runtime.Core.Synchronizer.Color;
using uPalette.Runtime.Core.Synchronizer.Gradient;
using static VRWARE.Cloud.Example.SceneKit;
using BuildInfo = Allavex.Framework.Core.BuildSystem.GP_BuildInfo;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        // uPalette's store: light and dark value of each ColorEntry (in enum order); Default = light.
        private static readonly string[] ThemeColours =
        {
            "1E6FFF 4D8DFF", "5A6B85 9AA8BF", "8A94A6 6B7385", "FFFFFF FFFFFF", "1A5FD6 7FB0FF", "2FA37C 45C495",
            "F5A623 F7B84B", "F2F4F7 2A2E35", "E3E8F0 363B44", "CCD5E2 454B56", "1E6FFF 4D8DFF", "D5D9E0 1F2228",
            "FFFFFF 23262C", "F7F8FA 1B1D22", "B0B7C3 4A505B", "FFFFFF 16181C", "16181C FFFFFF", "FFFFFF 16181C",
            "E5484D FF6B70", "2F7BFF 5A97FF", "7C4DFF 9D7BFF", "8A8F98 8A8F98", "FAFBFC 2E3239", "E9ECF0 3A3F47",
        };
        /// <summary>
        /// The same entry id is used twice: FillPalette stores the gradient under it, and the top
        /// bar's GradientSynchronizeEvent is pointed at it. Both must keep the same value.
        /// </summary>
        internal const string TopBarGradient = "5e0c6a1d-2b7f-4c39-9d0e-8f41a2b7c613";

        // Project assets: the title variable, the DPI broadcaster and Resources/Build/GlobalBuildSettings.
        private static readonly GP_StringVariable TitleText = Variable<GP_StringVariable>("GP_TitleTextVariable", "VRWARE Cloud");
        /// <summary>
        /// DpiChanged is handed to the screen-density monitor in BuildMyPageAndSide.
        /// </summary>
        internal static readonly GP_FloatBroadcaster DpiChanged = Named(ScriptableObject.CreateInstance<GP_FloatBroadcaster>(), "GP_DPIChangedBroadcaster");
        /// <summary>
        /// The build settings hold one Windows build-info asset, whose platform, version number and
        /// date are variable assets created through Variable.
        /// </summary>
        private static readonly GP_BuildSettings BuildSettings = Named(ScriptableObject.CreateInstance<GP_BuildSettings>(), "GlobalBuildSettings")
            .Set("windowsBuildInfo", Named(ScriptableObject.CreateInstance<BuildInfo>(), "GP_WindowsBuildInfo").Set("platform", RuntimePlatform.WindowsPlayer)
                .Set("buildPlatform", Variable<GP_StringVariable>("GP_BuildPlatform", "Windows")).Set("buildVersion", Variable<GP_IntVariable>("GP_BuildVersion", 42))
                .Set("buildDate", Variable<GP_StringVariable>("GP_BuildDate", "2025-01-28")));

        /// <summary>
        /// FillPalette runs first, so the store already holds the colour themes, entries and the
        /// top-bar gradient before any synchronizer component below is added. The build settings
        /// are registered under the path named in the field comment above.
        /// </summary>
        static partial void BuildMyPageAndSide(LauncherParts parts)
        {
            FillPalette();
            Resources.Register("Build/GlobalBuildSettings", BuildSettings);
            var canvas = parts.Canvas;
            // The Canvas and CanvasScaler are added only when missing, so an existing scaler is
            // reused and GP_ScaleFactor points at the one the canvas actually has.
            if (canvas.GetComponent<Canvas>() == null) canvas.AddComponent<Canvas>();
            var scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler == null) scaler = canvas.AddComponent<CanvasScaler>();
            // The scale-factor component is kept in a variable because the multiply-scale
            // component further down lists it among its scale factors.
            var scale = canvas.AddComponent<GP_ScaleFactor>().Set("canvasScaler", scaler).Set("frameCheckDelayTime", 0.5f);
            canvas.AddComponent<GP_ScreenDensityMonitor>().Set("_frameCheckDelayTime", 0.5f).Set("_dpiChangedBroadcaster", DpiChanged);
            // The title-bar text and icon components share one WindowTitle object under the
            // canvas.
            var title = Go("WindowTitle", canvas);
            title.AddComponent<GP_TitleBarTextChange>().Set("_titleTextVariable", TitleText).Set("_withAppVersion", true)
                .Set("_internalLocale", Loc("title_internal")).Set("_closedLocale", Loc("title_closed"));
            title.AddComponent<GP_TitleBarIconChange>().Set("_iconTexture", Named(new Texture2D(256, 256), "launcher_icon"));

            // Top bar with its gradient accent.
            var (top, topRoot) = View<GP_TopView>(canvas, "TopView");
            // The top controller is created as a root object and hides its view at Awake. In
            // BuildLicence, the validator's matched event calls Func_ShowView on parts.TopView to
            // show it again.
            top.Set("_controller", Go("TopController").AddComponent<GP_TopController>().Set("_view", top).Set("_onAwakeHideViewForLicenseVerify", true));
            Text(topRoot, "Logo", "VRWARE Cloud");
            var accent = Add<Image>(topRoot, "TopBarAccent");
            // The accent image's colour is evaluated from the gradient stored under
            // TopBarGradient, sampled at 0.5.
            var gradient = accent.gameObject.AddComponent<GradientSynchronizeEvent>();
            gradient.EntryId.Value = TopBarGradient;
            accent.gameObject.AddComponent<GP_GradientColorEvaluateSync>().Set("target", accent).Set("gradientSynchronizeEvent", gradient).Set("evaluate", 0.5f);

            // Side menu: shortcuts, colour theme, language, app-info version, UI scale, version label.
            var (side, sideRoot) = View<GP_SideView>(canvas, "SideView");
            // The side controller is both the view's controller and the Metatree panel's
            // _sideController, which is why it is held in a local variable. Like the top
            // controller, it hides its view at Awake until a licence validator shows it.
            var controller = Go("SideController").AddComponent<GP_SideController>().Set("_view", side).Set("_onAwakeHideViewForLicenseVerify", true)
                .Set("_appInfoObserver", parts.AppInfoObserver).Set("_themeController", Go("ThemeController").AddComponent<GP_ThemeController>())
                .Set("_darkModeTheme", ColorTheme.Dark).Set("_lightModeTheme", ColorTheme.Light)
                .Set("koreanLang", LocalizationSettings.AvailableLocales.GetLocale("ko-KR")).Set("englishLang", LocalizationSettings.AvailableLocales.GetLocale("en-US"));
            // The language and app-info groups are separate ToggleGroups, so choosing a language
            // never changes the app-info selection.
            var languages = Go("Languages", sideRoot).AddComponent<ToggleGroup>();
            var appInfo = Go("AppInfoVersions", sideRoot).AddComponent<ToggleGroup>();
            side.Set("_controller", controller)
                .Set("_shortcutVrwareCloudButton", TransitionButton(sideRoot, "CloudButton", "VRWARE Cloud"))
                .Set("_shortcutVrware365Button", TransitionButton(sideRoot, "V365Button", "VRWARE 365"))
                .Set("_colorThemeDarkToggle", CheckToggle(sideRoot, "DarkToggle", "Dark"))
                .Set("_colorThemeLightToggle", CheckToggle(sideRoot, "LightToggle", "Light"))
                .Set("_languageToggleGroup", languages)
                .Set("_languageKoreanToggle", ColourToggle(languages, "KoreanToggle", "한국어"))
                .Set("_languageEnglishToggle", ColourToggle(languages, "EnglishToggle", "English"))
                .Set("_appVersionToggleGroup", appInfo)
                .Set("_appInfoVer1Toggle", GroupToggle(appInfo, "AppInfoVer1Toggle", "App info v1", true))
                .Set("_appInfoVer2Toggle", GroupToggle(appInfo, "AppInfoVer2Toggle", "App info v2", false));
            // The slider's serialized bounds are set directly as 50 to 200, in whole steps.
            // GP_MultiplyScaleFactor takes it together with the scale factor created above and a
            // starting value of 1.
            var slider = Add<Slider>(sideRoot, "ScaleSlider").Set("m_MinValue", 50f).Set("m_MaxValue", 200f).Set("m_WholeNumbers", true);
            canvas.AddComponent<GP_MultiplyScaleFactor>().Set("_scaleFactorValue", 1f).Set("_scaleFactors", new[] { scale })
                .Set("_scaleFactorSlider", slider).Set("_scaleFactorText", Text(sideRoot, "ScaleText"));
            var versionButton = Button(sideRoot, "VersionButton");
            // The filters search the Addressables settings under the m_Keys path. Their key
            // strings match the catalog locations that PlayerBuildFiles writes, and
            // _catalogLocationsKey and _internalIdKey are the property names used in that JSON.
            View<GP_DetailAppVersionView>(sideRoot, "VersionView").view.Set("_versionText", Text(versionButton.gameObject, "VersionText"))
                .Set("_copyDetailVersionTextButton", versionButton).Set("_useCopyDetailVersionText", true).Set("_useAddressablesHash", false)
                .Set("_catalogLocationsKey", "m_CatalogLocations").Set("_internalIdKey", "m_InternalId")
                .Set("_localCatalogHashFilter", Filter("AddressablesMainContentCatalogCacheHash", SearchMode.DirectPath, "m_Keys", false, "AddressablesMainContentCatalogCacheHash"))
                .Set("_remoteCatalogHashFilter", Filter("AddressablesMainContentCatalogRemoteHash", SearchMode.DirectPath, "m_Keys", false, "AddressablesMainContentCatalogRemoteHash"));

            // The build-flavour notice (kept across scenes) and its flavour events.
            var notify = Go("NotifyAppVersionView").AddComponent<GP_NotifyAppVersionView>();
            // Both flavour notices start inactive. Each flavour event activates only its own
            // notice, so at most the matching one shows.
            var notifyRoot = Go("Root", notify.gameObject);
            GameObject internalUI = Text(notifyRoot, "InternalVersionUI", "Internal build").gameObject, closedUI = Text(notifyRoot, "ClosedVersionUI", "Closed build").gameObject;
            internalUI.SetActive(false);
            closedUI.SetActive(false);
            notify.Set("viewRoot", notifyRoot).Set("viewRootCanvasGroup", notifyRoot.AddComponent<CanvasGroup>())
                .Set("_internalVersionUI", internalUI).Set("_closedVersionUI", closedUI);
            notify.gameObject.AddComponent<GP_AppVersionUnityEvent>().Set("_internalEvent", Event(() => internalUI.SetActive(true)))
                .Set("_closedEvent", Event(() => closedUI.SetActive(true)));

            // My page: credit and licence, a page for each licence type of the launcher.
            var myPage = Go("MyPage", canvas);
            // The heading's underlay colour follows the Primary_Reversal palette entry through the
            // colour synchronize event paired with it.
            var heading = Text(myPage, "MyPageTitle", "My page");
            var underlay = heading.gameObject.AddComponent<ColorSynchronizeEvent>();
            underlay.EntryId.Value = ColorEntry.Primary_Reversal.ToEntryId();
            heading.gameObject.AddComponent<GP_TMPUnderlayColorSync>().Set("tmpText", heading).Set("colorSynchronizeEvent", underlay);
            // One page is built per licence type and stored in parts.MyPages under that type.
            // BuildLicence's mismatch event destroys the page for any type other than the verified
            // one.
            foreach (var type in new[] { "cloud", "vrware365" })
                parts.MyPages[type] = MyPage(myPage, type);

            // The Metatree home panel.
            var (metatree, metatreeRoot) = View<GP_TempMetatreeView>(canvas, "MetatreeView");
            // TempButton is a non-public nested type, so it is found by reflection.
            // Array.CreateInstance makes the array's element type that nested type itself, and
            // each element is created by Activator and filled through Set. If the type is not
            // found, GetNestedType returns null and Array.CreateInstance throws.
            var buttonType = typeof(GP_TempMetatreeView).GetNestedType("TempButton", BindingFlags.NonPublic);
            var links = new[] { ("MetatreeButton", "Open Metatree", "https://www.metatree.example"), ("LicenceShopButton", "Get a licence", "https://www.vrware.example/en/pricing") };
            var buttons = Array.CreateInstance(buttonType, links.Length);
            for (int i = 0; i < links.Length; i++)
                buttons.SetValue(Activator.CreateInstance(buttonType).Set("button", Button(metatreeRoot, links[i].Item1, links[i].Item2)).Set("url", links[i].Item3), i);
            var preview = Text(metatreeRoot, "MetatreePreview", "Preview");
            // The hide-for-play component receives the preview's CanvasGroup through its property
            // rather than through Set.
            preview.gameObject.AddComponent<GP_TempMetatreeUIHideForPlay>().CanvasGroup = preview.gameObject.AddComponent<CanvasGroup>();
            metatree.Set("_tempButtonList", buttons).Set("_sideController", controller)
                .Set("_tempTextList", new[] { Text(metatreeRoot, "Welcome", "Welcome, {$n}!"), Text(metatreeRoot, "Start", "{$n}, where do you start today?") })
                .Set("_tempCloudShortCut", Button(metatreeRoot, "MetatreeCloudButton", "VRWARE Cloud"))
                .Set("_temp365ShortCut", Button(metatreeRoot, "Metatree365Button", "VRWARE 365"));

            // The views are published on parts only at the end of this method. BuildLicence tests
            // and captures TopView, SideView and MetatreeView when it builds its listeners, so it
            // must run after this method, or the views get no show listener.
            parts.TopView = top;
            parts.SideView = side;
            parts.MetatreeView = metatree;
        }

        // One licence type's page: the credit and licence views, each with its controller.
        private static GameObject MyPage(GameObject myPage, string type)
        {
            // Each type's page is a child of the shared MyPage object. Both controllers are
            // created under it, so destroying the page also removes its views and controllers.
            var page = Go(type + "MyPage", myPage);
            var (credit, creditRoot) = View<GP_MyPageCreditView>(page, "MyPageCreditView");
            // Rows and Column build a table: twenty rows, each with one text child per column
            // name. For example, _regDateSectionTexts[0] and _amountSectionTexts[0] both sit under
            // CreditRow01, so every column array lines up index by index.
            var creditRows = Rows(creditRoot, "CreditRow", 20);
            credit.Set("_nicknameCurrentCreditText", Text(creditRoot, "NicknameCredit")).Set("_useablePointText", Text(creditRoot, "UseablePoint"))
                .Set("_creditChargeButton", Button(creditRoot, "ChargeButton", "Charge credits")).Set("_nicknameCurrentCreditLocale", Loc("mypage_credit_nickname"))
                .Set("_creditChargeUrl", "https://www.vrware.example/mypage/credit")
                .Set("_regDateSectionTexts", Column(creditRows, "Date")).Set("_typeSectionTexts", Column(creditRows, "Type"))
                .Set("_descSectionTexts", Column(creditRows, "Description")).Set("_amountSectionTexts", Column(creditRows, "Amount"))
                .Set("_balanceSectionTexts", Column(creditRows, "Balance"))
                .Set("_errorCreditObjects", new[] { ErrorNotice(creditRoot, "CreditError", "Could not load the credit history.") });
            var (license, licenseRoot) = View<GP_MyPageLicenseView>(page, "MyPageLicenseView");
            // The licence table has five rows, so each licence column array has five entries.
            var licenseRows = Rows(licenseRoot, "LicenseRow", 5);
            // Converts map each licence type id to its display name, for example "vrware365" to
            // "VRWARE 365".
            var converts = new[] { ("cloud", "VRWARE Cloud"), ("vrware365", "VRWARE 365") }
                .Select(c => new GP_MyPageLicenseView.LicenseTypeConvert { Target = c.Item1, Converted = c.Item2 }).ToArray();
            license.Set("_licenseTypeText", Text(licenseRoot, "LicenseType")).Set("_licenseGradeText", Text(licenseRoot, "LicenseGrade"))
                .Set("_licensePeriodText", Text(licenseRoot, "LicensePeriod")).Set("_licenseStartDate", Text(licenseRoot, "StartDate"))
                .Set("_licenseEndDate", Text(licenseRoot, "EndDate")).Set("_licenseRemainingDayText", Text(licenseRoot, "RemainingDays"))
                .Set("_licenseExpiringSoonText", Text(licenseRoot, "ExpiringSoon")).Set("_licenseExpandButton", Button(licenseRoot, "ExtendButton", "Extend licence"))
                .Set("_licenseTypeConverts", converts).Set("_licenseGradeLocale", Loc("mypage_license_grade"))
                .Set("_licenseStartDateLocale", Loc("mypage_license_start")).Set("_licenseEndDateLocale", Loc("mypage_license_end"))
                .Set("_licenseExpiringSoonLocale", Loc("mypage_license_expiring_soon")).Set("_licensePeriodLocale", Loc("mypage_license_period"))
                .Set("_licensePeriodYearLocale", Loc("mypage_license_period_year")).Set("_licensePeriodMonthLocale", Loc("mypage_license_period_month"))
                .Set("_licensePeriodDayLocale", Loc("mypage_license_period_day"))
                .Set("_codeSectionTexts", Column(licenseRows, "Code")).Set("_gradeSectionTexts", Column(licenseRows, "Grade"))
                .Set("_startDateSectionTexts", Column(licenseRows, "Start")).Set("_endDateSectionTexts", Column(licenseRows, "End"))
                .Set("_usageSectionTexts", Column(licenseRows, "Usage")).Set("_startDateFormat", "yyyy.MM.dd").Set("_endDateFormat", "yyyy.MM.dd")
                .Set("_errorLicenseObject", new[] { ErrorNotice(licenseRoot, "LicenseError", "Could not load the licence information.") });
            // Both controllers take this page's licence type, the shared user and licence
            // broadcasters, and F5 as the refresh key.
            Go("MyPageCreditController", page).AddComponent<GP_MyPageCreditController>().Set("_view", credit).Set("_licenseType", type)
                .Set("_userInformationBroadcaster", SharedAssets.UserInformation).Set("_licenseVerifyBroadcaster", SharedAssets.LicenseVerify).Set("_observeRefreshKey", Key.F5);
            Go("MyPageLicenseController", page).AddComponent<GP_MyPageLicenseController>().Set("_view", license).Set("_licenseType", type)
                .Set("_userInformationBroadcaster", SharedAssets.UserInformation).Set("_licenseVerifyBroadcaster", SharedAssets.LicenseVerify).Set("_observeRefreshKey", Key.F5);
            return page;
        }

        /// <summary>
        /// Sets the Unity object's name and returns the same instance, so it can sit inside a Set
        /// chain.
        /// </summary>
        private static T Named<T>(T asset, string name) where T : UnityEngine.Object
        {
            asset.name = name;
            return asset;
        }

        // A variable asset as the asset loader hands it over (OnAfterDeserialize has run).
        private static T Variable<T>(string name, object value) where T : ScriptableObject =>
            Resources.AssetLoaded(Named(ScriptableObject.CreateInstance<T>(), name).Set("initialValue", value));

        /// <summary>
        /// Wraps an enum entry's id string in a ColorEntryId, the type the colour-sync fields take.
        /// </summary>
        private static ColorEntryId Entry(ColorEntry entry) => new ColorEntryId(entry.ToEntryId());

        /// <summary>
        /// Reads three two-digit hex pairs as red, green and blue, with alpha always 255. For
        /// example, "0A1B2C" gives 10, 27 and 44. Characters past the sixth are ignored. A string
        /// shorter than six characters throws, and a non-hex digit makes Convert.ToByte throw.
        /// </summary>
        private static Color Hex(string hex) => new Color32(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), 255);

        // The uPalette store asset: Default, Dark and Light colour themes, one gradient.
        private static void FillPalette()
        {
            var colours = PaletteStore.Instance.ColorPalette;
            // An active theme means the store was already filled, so the method returns early.
            // This keeps a second call from adding the themes and gradient again.
            if (colours.ActiveTheme.Value != null) return;
            foreach (ColorTheme theme in Enum.GetValues(typeof(ColorTheme))) colours.AddTheme(theme.ToThemeId(), theme.ToString());
            // The index is cast to ColorEntry, so the table must stay in the enum's order and
            // length. Each string splits on its space: the first part goes to both Default and
            // Light, and the second part goes to Dark.
            for (int i = 0; i < ThemeColours.Length; i++)
            {
                string id = ((ColorEntry)i).ToEntryId(), light = ThemeColours[i].Split(' ')[0];
                colours.SetValue(id, ColorTheme.Default.ToThemeId(), Hex(light));
                colours.SetValue(id, ColorTheme.Light.ToThemeId(), Hex(light));
                colours.SetValue(id, ColorTheme.Dark.ToThemeId(), Hex(ThemeColours[i].Split(' ')[1]));
            }
            var gradients = PaletteStore.Instance.GradientPalette;
            gradients.AddTheme(GradientTheme.Default.ToThemeId(), "Default");
            // The gradient runs between two colour keys at 0 and 1, fully opaque at both ends, and
            // is stored under TopBarGradient for the single Default gradient theme.
            var topBar = new Gradient();
            topBar.SetKeys(new[] { new GradientColorKey(Hex("2F7BFF"), 0), new GradientColorKey(Hex("7C4DFF"), 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            gradients.SetValue(TopBarGradient, GradientTheme.Default.ToThemeId(), topBar);
        }

        // The player build's StreamingAssets/aa: Addressables' settings.json and the catalog hash shipped with the build.
        private static void PlayerBuildFiles()
        {
            // Nothing is written when settings.json already exists. The hash file is written
            // before settings.json, so if writing settings.json fails, the next call writes both
            // again.
            string aa = Addressables.RuntimePath, hash = aa + "/catalog_common.hash";
            if (File.Exists(aa + "/settings.json")) return;
            Directory.CreateDirectory(aa);
            File.WriteAllText(hash, "6dd50c1ed14c393364fefee2fb80e04f");
            // Each catalog location uses the m_Keys and m_InternalId names that the version view's
            // filters search for.
            JObject Location(string key, string id) => new JObject { ["m_Keys"] = new JArray(key), ["m_InternalId"] = id, ["m_Provider"] = "UnityEngine.ResourceManagement.ResourceProviders.TextDataProvider" };
            File.WriteAllText(aa + "/settings.json", new JObject
            {
                ["m_buildTarget"] = "StandaloneWindows64",
                ["m_CatalogLocations"] = new JArray(
                    Location("AddressablesMainContentCatalogRemoteHash", "https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client/production/static-assets/addressables/StandaloneWindows64/common/catalog_common.hash"),
                    Location("AddressablesMainContentCatalogCacheHash", "{UnityEngine.AddressableAssets.Addressables.RuntimePath}/catalog_common.hash")),
            }.ToString());
        }

        /// <summary>
        /// Builds a UnityEvent with one listener, used for the flavour, licence and other
        /// single-action events.
        /// </summary>
        private static UnityEvent Event(UnityAction action)
        {
            var e = new UnityEvent();
            e.AddListener(action);
            return e;
        }

        /// <summary>
        /// The names use a two-digit index starting at 1. For example, Rows(root, "LicenseRow", 5)
        /// gives LicenseRow01 through LicenseRow05.
        /// </summary>
        private static GameObject[] Rows(GameObject parent, string name, int count) =>
            Enumerable.Range(1, count).Select(i => Go($"{name}{i:00}", parent)).ToArray();

        /// <summary>
        /// Creates one text named name under each row, in the same order as the rows array.
        /// </summary>
        private static TMP_Text[] Column(GameObject[] rows, string name) => rows.Select(row => Text(row, name)).ToArray();

        /// <summary>
        /// The notice starts inactive. Its GameObject is returned so the view can receive it in its
        /// error-object list.
        /// </summary>
        private static GameObject ErrorNotice(GameObject parent, string name, string text)
        {
            var notice = Text(parent, name, text).gameObject;
            notice.SetActive(false);
            return notice;
        }

        // Colours by selection state: GP_TransitionColorSync on the graphic the broadcasting selectable tells.
        private static GP_TransitionColorSync Transition(Image graphic, bool notWhenToggled) =>
            graphic.gameObject.AddComponent<GP_TransitionColorSync>().Set("graphic", graphic).Set("normalColor", Entry(ColorEntry.Normal))
                .Set("highlightedColor", Entry(ColorEntry.Highlighted)).Set("pressedColor", Entry(ColorEntry.Pressed))
                .Set("selectedColor", Entry(ColorEntry.Selected)).Set("disabledColor", Entry(ColorEntry.Disabled))
                .Set("_notTransitionWhenToggleColorSync", notWhenToggled);

        /// <summary>
        /// The button's own Image is the graphic whose colour follows the selection state. Its
        /// transition sync applies even when toggled, which is the false argument.
        /// </summary>
        private static GP_TransitionBroadcastButton TransitionButton(GameObject parent, string name, string label)
        {
            var button = Add<GP_TransitionBroadcastButton>(parent, name);
            Text(button.gameObject, "Label", label);
            return button.Set("transitionColorSyncs", new List<GP_TransitionColorSync> { Transition(button.gameObject.AddComponent<Image>(), false) });
        }

        // A grouped toggle whose background takes the Selected colour while on, the state colours while off.
        private static Toggle ColourToggle(ToggleGroup group, string name, string label)
        {
            // One image carries two colour rules: GP_ToggleColorSync for on and off, and a
            // transition sync told to stand back while the toggle colour sync applies.
            var toggle = Add<GP_TransitionBroadcastToggle>(group.gameObject, name);
            Text(toggle.gameObject, "Label", label);
            var image = toggle.gameObject.AddComponent<Image>();
            toggle.gameObject.AddComponent<GP_ToggleColorSync>().Set("targetToggle", toggle).Set("graphic", image)
                .Set("trueColor", Entry(ColorEntry.Selected)).Set("falseColor", Entry(ColorEntry.Normal))
                .Set("colorSynchronizer", toggle.gameObject.AddComponent<GraphicColorSynchronizer>());
            // The group is assigned after Set has returned the toggle, so the toggle joins the
            // group passed in.
            toggle.Set("transitionColorSyncs", new List<GP_TransitionColorSync> { Transition(image, true) }).group = group;
            return toggle;
        }

        private static Toggle CheckToggle(GameObject parent, string name, string label)
        {
            var toggle = Add<Toggle>(parent, name);
            Text(toggle.gameObject, "Label", label);
            // The checkmark image is set as the Toggle's graphic, which Unity's Toggle shows while
            // on and hides while off.
            toggle.graphic = Add<Image>(toggle.gameObject, "Checkmark");
            return toggle;
        }

        private static Toggle GroupToggle(ToggleGroup group, string name, string label, bool on)
        {
            var toggle = Add<Toggle>(group.gameObject, name);
            Text(toggle.gameObject, "Label", label);
            // The initial state is set without raising onValueChanged, before the toggle joins the
            // group. For app info this leaves v1 on and v2 off, so the group starts with one
            // toggle on.
            toggle.SetIsOnWithoutNotify(on);
            toggle.group = group;
            return toggle;
        }
    }
}
