// The launcher scene's discovery and manuals panels (issue 9): the metadata observers with their response events,
// the discovery view (ads, related products, use cases, the special item) and the manuals view, with their prefabs.
using Allavex.Framework.Core.Optimization;
using Allavex.VRWARE.Cloud.Launcher;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        // The response events and the icon atlas: ScriptableObject assets of the project.
        private static readonly GP_AdsResponseEvent AdsResponse = SharedAssets.Asset<GP_AdsResponseEvent>("GP_AdsResponseEvent");
        private static readonly GP_RelatedProductResponseEvent RelatedProductResponse = SharedAssets.Asset<GP_RelatedProductResponseEvent>("GP_RelatedProductResponseEvent");
        private static readonly GP_UseCasesResponseEvent UseCasesResponse = SharedAssets.Asset<GP_UseCasesResponseEvent>("GP_UseCasesResponseEvent");
        private static readonly GP_ManualsResponseEvent ManualsResponse = SharedAssets.Asset<GP_ManualsResponseEvent>("GP_ManualsResponseEvent");
        private static readonly GP_GridTexturePacker ManualIconPacker = SharedAssets.Asset<GP_GridTexturePacker>("GP_ManualIconPacker");

        /// <summary>
        /// Each metadata observer and the controller that consumes its results are handed the same
        /// response event asset. The ads, related-product and use-case events go to both their
        /// observers and GP_DiscoveryController. The manuals event goes to both ManualsObserver and
        /// GP_ManualController. The observers are root-level objects, while the views and
        /// controllers sit under the launcher canvas.
        /// </summary>
        static partial void BuildDiscovery(LauncherParts parts)
        {
            // Each observer type names its event field differently, so the field name is passed in
            // alongside the event asset it receives.
            Observer<GP_AdsObserver>("AdsObserver", "_adsResponseEvent", AdsResponse);
            Observer<GP_RelatedProductObserver>("RelatedProductObserver", "_relatedProductResponseEvent", RelatedProductResponse);
            Observer<GP_UseCasesObserver>("UseCasesObserver", "_useCasesResponseEvent", UseCasesResponse);
            Observer<GP_ManualsObserver>("ManualsObserver", "_manualsResponseEvent", ManualsResponse);

            // View returns the view component together with the root object that the view's
            // children are built under.
            var (discovery, root) = View<GP_DiscoveryView>(parts.Canvas, "DiscoveryView");
            // Two ad carousels share the view's list, one for the "main" group and one for the
            // "sub" group. Each item prefab is built once through BuildPrefab, and its component
            // is taken from the returned object, so the view holds a component reference rather
            // than a GameObject.
            discovery.Set("_adsItems", new System.Collections.Generic.List<GP_AdsItem> { AdsItem(root, "MainAd", "main"), AdsItem(root, "SubAd", "sub") })
                .Set("_relatedProductParent", Go("RelatedProducts", root).transform)
                .Set("_relatedProductItemPrefab", SceneBuilders.BuildPrefab("GP_RelatedProductItem", RelatedProductItem).GetComponent<GP_RelatedProductItem>())
                .Set("_useCasesParent", Go("UseCases", root).transform)
                .Set("_useCasesItemPrefab", SceneBuilders.BuildPrefab("GP_UseCasesItem", UseCasesItem).GetComponent<GP_UseCasesItem>());
            // The controller gets the same three event assets that the observers above were given.
            // A different asset in either place would leave the two sides unlinked.
            Add<GP_DiscoveryController>(parts.Canvas, "DiscoveryController").Set("_view", discovery)
                .Set("_relatedProductResponseEvent", RelatedProductResponse).Set("_useCasesResponseEvent", UseCasesResponse).Set("_adsResponseEvent", AdsResponse);

            // The special item is a child of the discovery root, and its visible parts sit on a
            // Card child. The link button lives on the card, and the rotation effect tilts the
            // card's transform rather than the item itself.
            var special = Go("SpecialItem", root);
            var card = Go("Card", special);
            special.AddComponent<GP_SpecialItemLinkButton>().Set("_button", Button(card, "LinkButton", "VRWARE Cloud")).Set("_linkUrl", "https://www.vrware.example/en/cloud");
            // The rotation is bounded to 10 and -10 on x and y, with z fixed at 0 in both limits.
            special.AddComponent<GP_SpecialItemRotateEffect>().Set("_target", card.transform).Set("_maxRotation", new Vector3(10, 10, 0))
                .Set("_minRotation", new Vector3(-10, -10, 0)).Set("_sensitivity", 0.2f).Set("_returnSpeed", 5f);

            // The manuals panel is a separate view under the canvas, built the same way as
            // discovery: a parent for instances, a prefab, and a controller that shares the
            // manuals event.
            var (manuals, manualsRoot) = View<GP_ManualView>(parts.Canvas, "ManualView");
            manuals.Set("_manualsParent", Go("Manuals", manualsRoot).transform)
                .Set("_manualsItemPrefab", SceneBuilders.BuildPrefab("GP_ManualsItem", ManualsItem).GetComponent<GP_ManualsItem>());
            Add<GP_ManualController>(parts.Canvas, "ManualController").Set("_view", manuals).Set("_manualsResponseEvent", ManualsResponse);
        }

        /// <summary>
        /// The shared parts of every observer are the broadcaster, the "cloud" licence type and F5
        /// as the refresh key. The type-specific event field is set first, from the arguments.
        /// </summary>
        private static void Observer<T>(string name, string eventField, ScriptableObject responseEvent) where T : Component =>
            Go(name).AddComponent<T>().Set(eventField, responseEvent).Set("_licenseVerifyBroadcaster", SharedAssets.LicenseVerify)
                .Set("_licenseType", "cloud").Set("_observeRefreshKey", Key.F5);

        // An ad carousel of one group; its page toggle is a template inside it that joins its toggle group.
        private static GP_AdsItem AdsItem(GameObject parent, string name, string group)
        {
            // The carousel component is added on its own child object named after the item, and
            // its page toggles and button are built beneath it.
            var item = Add<GP_AdsItem>(parent, name);
            var pages = Go("PageToggles", item.gameObject);
            var toggleGroup = pages.AddComponent<ToggleGroup>();
            // The template's parent is created inactive, so the template is not shown in the
            // scene. It only serves as the prefab handed over as _adPageTogglePrefab.
            var template = Add<Toggle>(Go("PageToggleTemplate", item.gameObject, false), "PageToggle");
            // The template joins the toggle group here, so the reference is already set on the
            // object passed as the prefab.
            template.group = toggleGroup;
            // The CanvasGroup is added to the same PageToggles object that holds the toggle group
            // and parents the page toggles.
            return item.Set("_adGroup", group).Set("_adButton", Button(item.gameObject, "AdButton"))
                .Set("_adPageToggleParent", pages.transform).Set("_adPageToggleGroup", toggleGroup)
                .Set("_adPageToggleCanvasGroup", pages.AddComponent<CanvasGroup>()).Set("_adPageTogglePrefab", template)
                .Set("_autoPageChange", true).Set("_autoPageDelay", 5f);
        }

        /// <summary>
        /// Builds the related-product prefab's contents on the root that BuildPrefab hands in: the
        /// highlight tweens, two text fields and a view button.
        /// </summary>
        private static void RelatedProductItem(GameObject root)
        {
            var item = root.AddComponent<GP_RelatedProductItem>();
            Highlight(item, root).Set("_productNameText", Text(root, "Title")).Set("_productDescriptionText", Text(root, "Description"))
                .Set("_viewProductButton", Button(root, "ViewButton", "View"));
        }

        /// <summary>
        /// The use-case card carries only the highlight tweens and one button.
        /// </summary>
        private static void UseCasesItem(GameObject root) =>
            Highlight(root.AddComponent<GP_UseCasesItem>(), root).Set("_useCasesButton", Button(root, "CaseButton"));

        // The card's scale tweens: normal and highlighted, by id.
        private static T Highlight<T>(T item, GameObject root) where T : Component
        {
            // Both tweens are added to a Frame child, so highlighting scales the frame and not the
            // card root.
            var frame = Go("Frame", root);
            // A local helper adds one scale DOTweenAnimation per call, with a 0.2 duration and
            // autoPlay off, so nothing runs until the item plays it by id.
            DOTweenAnimation Tween(string id, float scale)
            {
                var tween = frame.AddComponent<DOTweenAnimation>();
                tween.id = id; tween.animationType = DOTweenAnimationType.Scale; tween.duration = 0.2f; tween.autoPlay = false;
                tween.endValueV3 = Vector3.one * scale;
                return tween;
            }
            // Each id passed as _normalTweenId or _highlightTweenId equals the id given to the
            // matching tween. Renaming one side means renaming the other. For example, "highlight"
            // targets a scale of 1.05 on every axis, and "normal" returns the frame to 1.
            return item.Set("_normalTweenAnims", new[] { Tween("normal", 1f) }).Set("_normalTweenId", "normal")
                .Set("_highlightTweenAnims", new[] { Tween("highlight", 1.05f) }).Set("_highlightTweenId", "highlight");
        }

        private static void ManualsItem(GameObject root)
        {
            // The title is created before the button group, so its text object comes first among
            // the item's children.
            var title = Text(root, "Title");
            var buttonUI = Go("ButtonUI", root);
            var button = Button(buttonUI, "OpenButton", "Open");
            // The border and fill images are children of the open button. The coming-soon notice
            // is passed as its GameObject rather than as a text component.
            root.AddComponent<GP_ManualsItem>().Set("_texturePacker", ManualIconPacker).Set("_manualTitleText", title)
                .Set("_manualButtonUI", buttonUI).Set("_manualButton", button)
                .Set("_buttonBorderImage", Add<Image>(button.gameObject, "Border")).Set("_buttonFillImage", Add<Image>(button.gameObject, "Fill"))
                .Set("_commingSoonUI", Text(root, "ComingSoon", "Coming soon").gameObject);
        }
    }
}
