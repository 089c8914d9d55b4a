// The launcher's scenes as their scene files would hold them: build scenes Initialize, Update and
// #999_SwitchScene; Addressables scenes login and launcher.
using Allavex.Framework.Core;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        /// <summary>
        /// Registers each builder under its scene name and a number: 0, 1 and 2 for the build
        /// scenes, and -1 for login and launcher, the two Addressables scenes.
        /// </summary>
        public static void Register()
        {
            PlayerBuildFiles(); // what a player build ships beside the exe (Addressables settings)
            SceneBuilders.Register("Initialize", 0, BuildInitialize);
            SceneBuilders.Register("Update", 1, BuildUpdate);
            // The scene is registered with an empty builder, so it gets no objects of its own.
            SceneBuilders.Register("#999_SwitchScene", 2, () => { });
            SceneBuilders.Register("login", -1, BuildLogin);
            SceneBuilders.Register("launcher", -1, BuildLauncher);
        }

        // A view whose viewRoot carries the CanvasGroup it fades.
        private static (T view, GameObject root) View<T>(GameObject parent, string name) where T : Component
        {
            // The view's own object sits under parent and has a child named Root that carries the
            // CanvasGroup. viewRoot and viewRootCanvasGroup can be base class fields, because Set
            // walks up BaseType. Root is returned so that callers put their widgets under it and
            // the fade covers them.
            var view = Add<T>(parent, name);
            var root = Go("Root", view.gameObject);
            view.Set("viewRoot", root).Set("viewRootCanvasGroup", root.AddComponent<CanvasGroup>());
            return (view, root);
        }

        /// <summary>
        /// The managers and the popup are created as root objects before the canvas. BuildPopup is
        /// called only from here, so the popup's objects exist in the Initialize scene alone.
        /// </summary>
        private static void BuildInitialize()
        {
            Go("LauncherScreen").AddComponent<GP_LauncherScreen>();
            Go("AddressablesSceneManager").AddComponent<GP_AddressablesSceneManager>();
            Go("PoolManager").AddComponent<GP_PoolManager>();
            BuildPopup();

            var canvas = Go("Canvas");
            var controller = Go("InitializeController").AddComponent<GP_InitializeController>();
            var (view, root) = View<GP_InitializeView>(canvas, "InitializeView");
            var loading = Go("LoadingUI", root);
            var popup = Go("NotifyPopup", root);
            view.Set("_controller", controller)
                .Set("_loadingUI", loading)
                .Set("_loadingBar", Add<Slider>(loading, "LoadingBar"))
                .Set("_notifyPopupUI", popup)
                .Set("_notifyPopupText", Text(popup, "NotifyText"))
                .Set("_notifyPopupConfirmButton", Button(popup, "ConfirmButton", "Confirm"))
                .Set("_notifyPopupQuitButton", Button(popup, "QuitButton", "Quit"))
                .Set("_failedLoadingAssetsLocale", Loc("failed_loading_assets"))
                .Set("_requiredUpdateLocale", Loc("required_update"));
            // currentScene and mainScene both point to Initialize, and _updateScene points to
            // Update, so the controller holds the reference to the scene built by BuildUpdate.
            controller.Set("_view", view)
                .Set("currentScene", SceneRef("Initialize"))
                .Set("mainScene", SceneRef("Initialize"))
                .Set("_updateScene", SceneRef("Update"));
        }

        // The question and notice popup that GP_PopupController.Func_Popup shows.
        private static void BuildPopup()
        {
            var controller = Go("PopupController").AddComponent<GP_PopupController>();
            var (view, root) = View<GP_PopupView>(controller.gameObject, "PopupView");
            // The buttons pass no label, so Button adds no Label child. The Label text objects are
            // added in the chain below instead, which leaves each button with exactly one Label.
            var positive = Button(root, "PositiveButton");
            var negative = Button(root, "NegativeButton");
            // popupGroup gets the same CanvasGroup that View added to Root, so popupGroup and
            // viewRootCanvasGroup hold one component.
            view.Set("popupGroup", root.GetComponent<CanvasGroup>())
                .Set("_titleText", Text(root, "Title"))
                .Set("_descriptionText", Text(root, "Description"))
                .Set("_positiveButton", positive)
                .Set("_positiveButtonText", Text(positive.gameObject, "Label"))
                .Set("_negativeButton", negative)
                .Set("_negativeButtonText", Text(negative.gameObject, "Label"));
            controller.Set("_view", view);
        }
    }
}
