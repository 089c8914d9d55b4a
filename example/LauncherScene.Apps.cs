// The launcher scene's app catalogue (issues 7 and 8): the Apps.json observer, the app controller with its
// downloader, installer, launcher and usage tracker, the app view with its lists, item prefabs, category and
// section toggles, and the app specs, QR and description popups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Allavex.Framework.Core;
using Allavex.Framework.Core.DataFiltering;
using Allavex.Framework.Core.Optimization;
using Allavex.Framework.Core.UI;
using Allavex.Framework.Locale;
using Allavex.VRWARE.Cloud;
using Allavex.VRWARE.Cloud.Launcher;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        /// <summary>
        /// Builds the app catalogue into parts.Canvas. An observer and a controller share one
        /// apps-response event asset. A view holds category toggles and three filtered list
        /// sections whose item prefabs share one texture packer. A controller owns the download,
        /// install, launch and usage modules. Three detail popups are driven by a detail
        /// controller. At the end, the view and observer are stored in parts so later builders,
        /// such as the licence validators, can reach them.
        /// </summary>
        static partial void BuildAppCatalogue(LauncherParts parts)
        {
            // This one event asset is handed to both the observer and the controller, and it is
            // the only link between them here.
            var appsResponse = ScriptableObject.CreateInstance<GP_AppsResponseEvent>();
            // A single packer instance is shared by every item prefab built below.
            var packer = ScriptableObject.CreateInstance<GP_GridTexturePacker>();
            // The observer is given Key.F5 as its refresh key and the licence-verify broadcaster
            // shared with the licence builder.
            var observer = Go("AppInfoObserver").AddComponent<GP_AppInfoObserver>()
                .Set("appsResponseEvent", appsResponse).Set("observeRefreshKey", Key.F5)
                .Set("_licenseVerifyBroadcaster", SharedAssets.LicenseVerify);
            Go("ContentDebug").AddComponent<GP_ContentDebug>().DebugText = Text(Go("DebugPanel", parts.Canvas, false), "DebugText");

            // The app view: recent strip, category toggles, sections with their lists.
            var (view, root) = View<GP_AppView>(parts.Canvas, "AppView");
            // Created before the category toggles because each toggle's event listens to this
            // controller's Func_OnChangeCategory.
            var controller = Go("AppController").AddComponent<GP_AppController>();
            Text(root, "RecentTitle", "Recent apps");
            var recent = Go("RecentApps", root);
            var categories = Go("Categories", root);
            var group = categories.AddComponent<ToggleGroup>();
            // "All" passes a null filter and starts on. Because every category shares one
            // ToggleGroup, at most one category is on at a time.
            AppCategory(categories, group, controller, "AllCategory", "All", null, true);
            foreach (var name in new[] { "Education", "Creation", "Tool" })
                AppCategory(categories, group, controller, name + "Category", name, Filter(name, SearchMode.DirectPath, "category", false, name.ToLowerInvariant()), false);
            var installedList = AppSection(root, "Installed", "Installed apps");
            var cloudList = AppSection(root, "Cloud", "VRWARE Cloud apps");
            var anyDeviceList = AppSection(root, "AnyDevice", "On the web and mobile");

            // AppListInfo is a non-public nested type, so the list is built through reflection: a
            // List<AppListInfo> is made by MakeGenericType and filled with instances whose fields
            // are set by name.
            var infoType = typeof(GP_AppView).GetNestedType("AppListInfo", BindingFlags.NonPublic);
            var infos = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(infoType));
            // Each entry binds a list parent, the item prefab to spawn there, and the filter that
            // picks its apps, with an empty specialItems array.
            void List(GameObject parent, GP_AppDataBaseItem prefab, GP_JsonFilterSettings filter) =>
                infos.Add(Activator.CreateInstance(infoType).Set("parent", (RectTransform)parent.transform).Set("prefab", prefab)
                    .Set("filterSettings", filter).Set("specialItems", new RectTransform[0]));
            List(cloudList, AppCardPrefab<GP_AppDataBigCardItem>("AppDataBigCardItem", packer),
                Filter("CloudApps", SearchMode.DirectPath, "permissions.allowed_groups", false, "cloud"));
            // Installed apps are those whose LocalAppState equals either the Latest or the Update
            // enum value, compared as their integer strings.
            List(installedList, AppShortcutPrefab<GP_AppDataShortcutItem>("AppDataShortcutItem", packer),
                Filter("InstalledApps", SearchMode.Recursive, "LocalAppState", false, ((int)AppState.Latest).ToString(), ((int)AppState.Update).ToString()));
            // Apps reach this list when "platform" holds Web, Android or iOS, searched
            // recursively.
            List(anyDeviceList, AppCardPrefab<GP_AppDataCardItem>("AppDataCardItem", packer),
                Filter("AnyDeviceApps", SearchMode.Recursive, "platform", false, "Web", "Android", "iOS"));
            // The recent strip uses the small shortcut prefab. The installed and cloud list
            // parents are also set on their own fields, beside their entries in _appListInfos.
            view.Set("_appListInfos", infos)
                .Set("_installedOrRecentlyUsedAppsParent", (RectTransform)recent.transform)
                .Set("_installedOrRecentlyUsedAppItemPrefab", AppShortcutPrefab<GP_AppDataSmallShortcutItem>("AppDataSmallShortcutItem", packer))
                .Set("_installedAppListParent", (RectTransform)installedList.transform)
                .Set("_vrwareCloudAppListParent", (RectTransform)cloudList.transform);

            // The controller and its app modules.
            controller.Set("_ignoreAppsFilters", new List<GP_JsonFilterSettings> { Filter("IgnoreLauncher", SearchMode.DirectPath, "app_id", true, "VRWARECloudLauncher") })
                .Set("_view", view).Set("_appsResponseEvent", appsResponse)
                .Set("_appDownloader", Go("AppDownloader").AddComponent<GP_AppDownloader>().Set("_downloadTaskLimit", 2))
                .Set("_appInstaller", Go("AppInstaller").AddComponent<GP_AppInstaller>())
                .Set("_appLauncher", Go("AppLauncher").AddComponent<GP_AppLauncher>())
                .Set("_appUsageTracker", Go("AppUsageTracker").AddComponent<GP_AppUsageTracker>())
                .Set("_appInfoObserver", observer)
                .Set("_installedOrRecentlyUsedAppFilterSetting", Filter("InstalledOrRecentlyUsed", SearchMode.Recursive, "LocalAppState", true, ((int)AppState.Install).ToString()))
                .Set("_installPopup", AppPopup("app_install_title", "app_install_desc", "app_install_ok", "app_popup_cancel"))
                .Set("_updatePopup", AppPopup("app_update_title", "app_update_desc", "app_update_ok", "app_popup_cancel"))
                .Set("_uninstallPopup", AppPopup("app_uninstall_title", "app_uninstall_desc", "app_uninstall_ok", "app_popup_cancel"))
                .Set("_appDataInvalidPopup", AppPopup("app_notice_title", "app_data_invalid", "app_popup_ok"));

            // The app detail popups.
            var (specs, specsRoot) = View<GP_AppSpecsView>(parts.Canvas, "AppSpecsView");
            var specsUI = Go("SpecsPopup", specsRoot, false);
            // Both spec headers are children of the popup, and the tab and section-item prefabs
            // are built once here for the view to copy.
            specs.Set("_titleText", Text(specsUI, "Title")).Set("_titleLocale", Loc("app_specs_title"))
                .Set("_closeButton", Button(specsUI, "CloseButton", "Close")).Set("_specsUI", specsUI.AddComponent<CanvasGroup>())
                .Set("_minimumSpecs", Text(specsUI, "MinimumHeader", "Minimum").gameObject)
                .Set("_recommendedSpecs", Text(specsUI, "RecommendedHeader", "Recommended").gameObject)
                .Set("_specsTabPrefab", AppTogglePrefab("SpecsTab")).Set("_specsTabParent", (RectTransform)Go("SpecsTabs", specsUI).transform)
                .Set("_specsSectionItemPrefab", AppSpecsSectionPrefab()).Set("_specsItemParent", (RectTransform)Go("SpecsItems", specsUI).transform);

            var (qr, qrRoot) = View<GP_AppQRView>(parts.Canvas, "AppQRView");
            var qrUI = Go("QRPopup", qrRoot, false);
            // QRDescriptionInfo is non-public as well, so the same reflection pattern fills a list
            // with one localized description per platform: Android and iPhone.
            var descriptionType = typeof(GP_AppQRView).GetNestedType("QRDescriptionInfo", BindingFlags.NonPublic);
            var descriptions = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(descriptionType));
            descriptions.Add(Activator.CreateInstance(descriptionType).Set("locale", Loc("app_qr_desc_android")).Set("platform", RuntimePlatform.Android));
            descriptions.Add(Activator.CreateInstance(descriptionType).Set("locale", Loc("app_qr_desc_ios")).Set("platform", RuntimePlatform.IPhonePlayer));
            qr.Set("_qrEncoder", qrUI.AddComponent<QRCodeEncodeController>()).Set("_qrUIGroup", qrUI.AddComponent<CanvasGroup>())
                .Set("_closeButton", Button(qrUI, "CloseButton", "Close")).Set("_qrImage", Add<RawImage>(qrUI, "QRImage"))
                .Set("_qrAppNameText", Text(qrUI, "AppName")).Set("_qrPlatformText", Text(qrUI, "Platform"))
                .Set("_qrDescriptionText", Text(qrUI, "Description")).Set("_qrUseableText", Text(qrUI, "Useable"))
                .Set("_qrPlatformTitleLocale", Loc("app_qr_platform_title")).Set("_qrPlatformUseableLocale", Loc("app_qr_useable"))
                .Set("_qrDescriptions", descriptions);

            var (description, descriptionRoot) = View<GP_AppDescriptionView>(parts.Canvas, "AppDescriptionView");
            var descriptionUI = Go("DescriptionPopup", descriptionRoot, false);
            var thumbnail = Add<RawImage>(descriptionUI, "Thumbnail");
            // The EventTrigger sits on the thumbnail image itself, so pointer events on the
            // thumbnail reach the view.
            description.Set("_titleText", Text(descriptionUI, "Title")).Set("_closeButton", Button(descriptionUI, "CloseButton", "Close"))
                .Set("_descriptionUI", descriptionUI.AddComponent<CanvasGroup>()).Set("_descriptionText", Text(descriptionUI, "Description"))
                .Set("_thumbnailRawImage", thumbnail).Set("_eventTrigger", thumbnail.gameObject.AddComponent<EventTrigger>())
                .Set("_thumbnailTogglePrefab", AppTogglePrefab("ThumbnailToggle"))
                .Set("_thumbnailToggleParent", (RectTransform)Go("ThumbnailToggles", descriptionUI).transform);

            var detail = Go("AppDetailController");
            // The specs and description observers are added to the same object as the detail
            // controller that uses them.
            detail.AddComponent<GP_AppDetailController>().Set("_appView", view).Set("_appSpecsView", specs).Set("_appQRView", qr)
                .Set("_appDescriptionView", description)
                .Set("_appSpecsObserver", detail.AddComponent<GP_AppSpecsObserver>())
                .Set("_appDescriptionObserver", detail.AddComponent<GP_AppDescriptionObserver>())
                .Set("_notSupportAppSpecsPopup", AppPopup("app_notice_title", "app_specs_not_supported", "app_popup_ok"))
                .Set("_notSupportAppDescriptionPopup", AppPopup("app_notice_title", "app_description_not_supported", "app_popup_ok"));

            // Stored after everything is wired, so the licence builder that runs later can show
            // this view on a matching licence.
            parts.AppView = view;
            parts.AppInfoObserver = observer;
        }

        /// <summary>
        /// A popup with no negative text still gets "app_popup_cancel" for that field, but
        /// _useNegativeButton is false, so only the positive button is used.
        /// </summary>
        private static GP_LocalizedStringPopupData AppPopup(string title, string description, string positive, string negative = null) =>
            ScriptableObject.CreateInstance<GP_LocalizedStringPopupData>().Set("_titleText", Loc(title)).Set("_descriptionText", Loc(description))
                .Set("_positiveButtonText", Loc(positive)).Set("_negativeButtonText", Loc(negative ?? "app_popup_cancel"))
                .Set("_useNegativeButton", negative != null);

        /// <summary>
        /// Each category toggle carries a GP_AppCategoryJsonFilterEvent that pairs the toggle with
        /// its filter and an event already pointing at the controller.
        /// </summary>
        private static void AppCategory(GameObject parent, ToggleGroup group, GP_AppController controller, string name, string label, GP_JsonFilterSettings filter, bool on)
        {
            var toggle = Add<Toggle>(parent, name);
            Text(toggle.gameObject, "Label", label);
            toggle.isOn = on;
            toggle.group = group;
            var changed = new UnityEvent<GP_JsonFilterSettings>();
            changed.AddListener(controller.Func_OnChangeCategory);
            toggle.gameObject.AddComponent<GP_AppCategoryJsonFilterEvent>().Set("target", toggle).Set("jsonFilterSettings", filter).Set("toggleEvent", changed);
        }

        // A section toggle with the GP_ContentGroup it shows and hides; returns the section's list parent.
        private static GameObject AppSection(GameObject parent, string name, string title)
        {
            var toggle = Add<Toggle>(parent, name + "SectionToggle");
            Text(toggle.gameObject, "Label", title);
            toggle.isOn = true;
            var section = Go(name + "Section", parent);
            section.AddComponent<GP_ContentGroup>().Set("_target", toggle)
                .Set("_canvasGroup", section.AddComponent<CanvasGroup>()).Set("_layoutElement", section.AddComponent<LayoutElement>());
            return Go(name + "AppList", section);
        }

        private static void AppItemType(GP_AppDataBaseItem item, string type)
        {
            // _itemType is private, so it is set by reflection. Enum.Parse against the field's own
            // type means the string must be one of that enum's member names, or it throws.
            var field = typeof(GP_AppDataBaseItem).GetField("_itemType", BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(item, Enum.Parse(field.FieldType, type));
        }

        /// <summary>
        /// Adds the widgets every app item has, shared by shortcuts and cards, and returns the item
        /// so callers can add their own parts.
        /// </summary>
        private static T AppItemBase<T>(GameObject root, GP_GridTexturePacker packer, string type) where T : GP_AppDataBaseItem
        {
            var item = root.AddComponent<T>();
            AppItemType(item, type);
            item.Set("_texturePacker", packer).Set("_canvasGroup", root.AddComponent<CanvasGroup>()).Set("_layoutElement", root.AddComponent<LayoutElement>())
                .Set("_appIconImage", Add<Image>(root, "AppIcon")).Set("_appNameText", Text(root, "AppName"))
                .Set("_installButton", Button(root, "InstallButton", "Install")).Set("_updateButton", Button(root, "UpdateButton", "Update"))
                .Set("_launchButton", Button(root, "LaunchButton", "Launch")).Set("_openWebButton", Button(root, "OpenWebButton", "Open Web"));
            return item;
        }

        private static T AppShortcutPrefab<T>(string name, GP_GridTexturePacker packer) where T : GP_AppDataBaseItem
        {
            T item = null;
            // item is assigned inside the BuildPrefab callback, and the value returned afterwards
            // is whatever that callback stored.
            SceneBuilders.BuildPrefab(name, root =>
            {
                // Only GP_AppDataShortcutItem gets "Shortcut"; any other type, here the small
                // shortcut, gets "ShortcutSmall".
                item = AppItemBase<T>(root, packer, typeof(T) == typeof(GP_AppDataShortcutItem) ? "Shortcut" : "ShortcutSmall");
                if (item is GP_AppDataShortcutItem)
                    item.Set("highlightsAnim", new DOTweenAnimation[0]).Set("unhighlightsAnim", new DOTweenAnimation[0]);
            });
            return item;
        }

        // GP_AppDataCardItem or GP_AppDataBigCardItem: the shared parts, then each one's own.
        private static T AppCardPrefab<T>(string name, GP_GridTexturePacker packer) where T : GP_AppDataBaseItem
        {
            T item = null;
            SceneBuilders.BuildPrefab(name, root =>
            {
                // Both card kinds share the item type "Card" and everything up to the branch
                // below.
                item = AppItemBase<T>(root, packer, "Card");
                var dropdown = Add<TMP_Dropdown>(root, "PlatformDropdown");
                dropdown.Set("m_Placeholder", Add<Image>(dropdown.gameObject, "Placeholder"));
                // Five platform options are filled in up front for the card's platform dropdown.
                foreach (var platform in new[] { "Windows", "Web", "Android", "iOS", "macOS" }) dropdown.options.Add(new TMP_Dropdown.OptionData(platform));
                // The progress bar and its resume, pause and cancel buttons sit under one
                // CanvasGroup.
                var progress = Go("Progress", root);
                item.Set("_detailPlatformDropdown", dropdown)
                    .Set("_detailPlatformDropdownOptionCache", root.AddComponent<GP_TMPDropdownOptionCache>().Set("_dropdown", dropdown))
                    .Set("_appDescriptionText", Text(root, "AppDescription")).Set("_appVersionText", Text(root, "AppVersion"))
                    .Set("_deleteButton", Button(root, "DeleteButton", "Delete"))
                    .Set("_installingButton", Button(root, "InstallingButton", "Installing")).Set("_updatingButton", Button(root, "UpdatingButton", "Updating"))
                    .Set("_launchingButton", Button(root, "LaunchingButton", "Launching")).Set("_uninstallingButton", Button(root, "UninstallingButton", "Uninstalling"))
                    .Set("_downloadMobileAppButton", Button(root, "DownloadMobileAppButton", "Get the mobile app"))
                    .Set("_progressUI", progress.AddComponent<CanvasGroup>()).Set("_progressSlider", Add<Slider>(progress, "ProgressBar"))
                    .Set("_progressPlayButton", Button(progress, "ResumeButton", "Resume")).Set("_progressPauseButton", Button(progress, "PauseButton", "Pause"))
                    .Set("_progressCancelButton", Button(progress, "CancelButton", "Cancel"));
                // The small card gets description, promotion badges and highlight arrays. Any
                // other type reaching the else branch, here the big card, gets specs, a detail
                // link and one support button per platform.
                if (item is GP_AppDataCardItem)
                    item.Set("_descriptionButton", Button(root, "DescriptionButton", "Description"))
                        .Set("_promotionNew", Text(root, "PromotionNew", "New").gameObject).Set("_promotionPopular", Text(root, "PromotionPopular", "Popular").gameObject)
                        .Set("highlightsAnim", new DOTweenAnimation[0]).Set("unhighlightsAnim", new DOTweenAnimation[0]);
                else
                {
                    var link = Button(root, "DetailLinkButton");
                    item.Set("_detailButton", Button(root, "SpecsButton", "Specs"))
                        .Set("_detailLinkButton", link).Set("_detailLinkText", Text(link.gameObject, "Label", "Details"))
                        .Set("_supportWindowsButton", Button(root, "SupportWindowsButton", "Windows")).Set("_supportWebButton", Button(root, "SupportWebButton", "Web"))
                        .Set("_supportAndroidButton", Button(root, "SupportAndroidButton", "Android")).Set("_supportIosButton", Button(root, "SupportIosButton", "iOS"))
                        .Set("_supportMacOsButton", Button(root, "SupportMacOsButton", "macOS"));
                }
            });
            return item;
        }

        private static Toggle AppTogglePrefab(string name)
        {
            Toggle toggle = null;
            // A bare toggle with an empty label, used as the template for spec tabs and thumbnail
            // toggles.
            SceneBuilders.BuildPrefab(name, root => { toggle = root.AddComponent<Toggle>(); Text(root, "Label"); });
            return toggle;
        }

        private static GP_AppSpecsSectionItem AppSpecsSectionPrefab()
        {
            GP_AppSpecsSectionItem item = null;
            // Each section item has a minimum and a recommended block, each with its own value
            // text.
            SceneBuilders.BuildPrefab("AppSpecsSectionItem", root =>
            {
                var minimum = Go("Minimum", root);
                var recommended = Go("Recommended", root);
                item = root.AddComponent<GP_AppSpecsSectionItem>().Set("_canvasGroup", root.AddComponent<CanvasGroup>())
                    .Set("_layoutElement", root.AddComponent<LayoutElement>()).Set("_sectionText", Text(root, "Section"))
                    .Set("_minimumUI", minimum).Set("_minimumValueText", Text(minimum, "Value"))
                    .Set("_recommendedUI", recommended).Set("_recommendedValueText", Text(recommended, "Value"));
            });
            return item;
        }
    }
}
