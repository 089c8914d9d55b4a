// The build scene Update (buildIndex 1): the launcher's self-update with its download and install popups.
using Allavex.Framework.Core.DataFiltering;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using UnityEngine.UI;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        // The GP_JsonFilterSettings asset that picks the launcher's own Apps.json entry.
        private static readonly GP_JsonFilterSettings LauncherFilter = Filter("Launcher", SearchMode.DirectPath, "app_id", false, "VRWARECloudLauncher");

        /// <summary>
        /// Builds the Update scene's objects and wires the view and the controller to each other;
        /// each Set names a serialized field and throws MissingFieldException if neither the
        /// object's type nor any base class declares it.
        /// </summary>
        private static void BuildUpdate()
        {
            var canvas = Go("Canvas");
            var controller = Go("UpdateController").AddComponent<GP_UpdateController>();
            // The same downloader component that gets _downloadTaskLimit = 1 here is handed to the
            // controller as _appDownloader below.
            var downloader = Go("AppDownloader").AddComponent<GP_AppDownloader>().Set("_downloadTaskLimit", 1);
            var (view, root) = View<GP_UpdateView>(canvas, "UpdateView");
            // DownloadUI and Popup pass active = false, so both start inactive, unlike the
            // LoadingUI and NotifyPopup of the Initialize scene, and their child widgets stay
            // hidden until the object is activated.
            var download = Go("DownloadUI", root, false);
            var popup = Go("Popup", root, false);
            // The view and the controller reference each other: the view gets _controller here and
            // the controller gets _view below, and both are the objects created above.
            view.Set("_controller", controller)
                .Set("_updateDownloadUI", download)
                .Set("_updateDownloadingText", Text(download, "DownloadingText", "Downloading the update..."))
                .Set("_updateFileDownloadProgressBar", Add<Slider>(download, "ProgressBar"))
                .Set("_popupUI", popup)
                .Set("_popupText", Text(popup, "PopupText"))
                .Set("_popupConfirmButton", Button(popup, "ConfirmButton", "Confirm"))
                .Set("_popupCancelButton", Button(popup, "CancelButton", "Cancel"))
                .Set("_popupAskFileDownloadLocale", Loc("update_ask_file_download"))
                .Set("_popupNotEnoughFreeSpaceLocale", Loc("update_not_enough_free_space"))
                .Set("_popupNotMatchFileLocale", Loc("update_not_match_file"))
                .Set("_popupNotFoundLocale", Loc("update_not_found"))
                .Set("_popupInstallLocale", Loc("update_install"));
            // The SceneRef values resolve to the paths Assets/Scenes/Initialize.unity for
            // _prevScene and Assets/Scenes/Update.unity for _currentScene.
            controller.Set("_view", view)
                .Set("_launcherFilterSettings", LauncherFilter)
                .Set("_appDownloader", downloader)
                .Set("_prevScene", SceneRef("Initialize"))
                .Set("_currentScene", SceneRef("Update"));
        }
    }
}
