/*
 * Runs the launcher's startup sequence. Once localization is ready, it sets up the cache storage,
 * fetches a JSON service config, and stops at a popup if maintenance is active or the app version
 * is below the required launcher version. Only when both checks pass does it load a remote
 * Addressables catalog, download the "login" content behind a progress bar, and add the login
 * scene additively. The config is saved to a field by the maintenance check and read by the
 * version check, so the two must run in that order. Each failure path logs a JSON summary and
 * shows a popup whose action reloads this scene to retry.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Gpm.CacheStorage;
using Allavex.Framework.Core;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Platforms.Windows;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Allavex.VRWARE.Cloud.Launcher
{
    /// <summary>
    /// The view and the three scene references must be assigned in the Inspector, since every path
    /// through the class calls into them.
    /// </summary>
    public class GP_InitializeController : MonoBehaviour
    {
        [SerializeField] private GP_InitializeView _view;
        [SerializeField] private SceneReference currentScene;
        [SerializeField] private SceneReference mainScene;
        
        /// <summary>
        /// A computed property, so the path is rebuilt from the remote app version on every read
        /// and points at the common Windows 64-bit catalog for that version.
        /// </summary>
        private string ExternalCatalog =>
            $"https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client/{GP_BuildInfo.RemoteAppVersion}/static-assets/addressables/StandaloneWindows64/common/catalog_common.bin";

        /// <summary>
        /// Unlike the catalog path, this field initializer is evaluated once, when the component
        /// instance is created.
        /// </summary>
        private readonly string ServiceConfigUrl =
            $"https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client/{GP_BuildInfo.RemoteAppVersion}/metadata/service_config.json";

        /// <summary>
        /// Stays null until the maintenance check deserializes it; Func_CheckLauncherUpdate reads
        /// it without a null check, which is why it only runs after that check succeeds.
        /// </summary>
        private ServiceConfigData _serviceConfigData;

        [Header("- Update")]
        [SerializeField] private SceneReference _updateScene;

        private void Awake()
        {
            // Clears any loading UI and popup before Start begins showing them again, which
            // matters when the scene is reloaded to retry.
            _view.Func_HideLoadingUI();
            _view.Func_ClearPopup();

            if (!Application.isEditor)
            {
                // Applied only in builds; the editor window is left alone.
                GP_WindowsUtility.Func_SetMinimumSize(1106, 732);
            }
        }

        private async void Start()
        {
            // Waited on first so that SelectedLocale is available when the maintenance check picks
            // a message.
            await LocalizationSettings.InitializationOperation;

            GpmCacheStorage.Initialize(10000, 5242880, 2592000, CacheRequestType.FIRSTPLAY, 31536000, 1);

            // The && short-circuits: the version check runs only after the config was fetched and
            // maintenance is off, and login loads only if neither check raised a popup.
            if (await Func_CheckServiceMaintenance() && Func_CheckLauncherUpdate())
            {
                Func_LoadLogin();
            }
        }

        // 점검 서비스 체크
        private async UniTask<bool> Func_CheckServiceMaintenance()
        {
            // The request is disposed when the method returns; request.error is read inside the
            // catch, before that happens.
            using var request = UnityWebRequest.Get(ServiceConfigUrl);

            try
            {
                await request.SendWebRequest();

                // A malformed body, or a null result reaching the Maintenance access, throws and
                // is handled by the same catch as network errors.
                _serviceConfigData = JsonConvert.DeserializeObject<ServiceConfigData>(request.downloadHandler.text);

                if (_serviceConfigData.Maintenance.IsActive)
                {
                    // Example: with "ko-KR" selected and no "ko-KR" entry, the "en-US" message is
                    // used instead.
                    var currentLocale = LocalizationSettings.SelectedLocale.Identifier.Code;
                    var maintenanceData =
                        _serviceConfigData.Maintenance.LocalizedMessages.FirstOrDefault(msg => msg.Locale == currentLocale);
                    if (maintenanceData == null)
                    {
                        maintenanceData =
                            _serviceConfigData.Maintenance.LocalizedMessages.FirstOrDefault(msg =>
                                msg.Locale == "en-US");
                    }

                    // If neither locale has a message, no popup appears and the method still
                    // returns false, so startup stops here.
                    if (maintenanceData != null)
                    {
                        _view.Func_ShowPopup(maintenanceData.Reason + "\n\n" +
                                             maintenanceData.Detail,
                            Func_ReloadInitializeScene);
                    }
                }
                else
                {
                    // The only path that returns true: the config loaded and maintenance is
                    // inactive.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Both branches build the same log: a fixed tag, the exception type name mapped to
                // its message, and the inner exception's type and message when there is one.
                switch (ex)
                {
                    case UnityWebRequestException webEx:
                    {
                        JObject log = webEx.InnerException != null
                            ? new JObject()
                            {
                                { "log", "check service maintenance error" },
                                { ex.GetType().Name, webEx.Message },
                                { ex.InnerException.GetType().Name, ex.InnerException.Message }
                            }
                            : new JObject()
                            {
                                { "log", "check service maintenance error" },
                                { ex.GetType().Name, webEx.Message },
                            };
                        Debug.Log(log.ToString(Formatting.Indented));
                        break;
                    }
                    default:
                    {
                        JObject log = ex.InnerException != null
                            ? new JObject()
                            {
                                { "log", "check service maintenance error" },
                                { ex.GetType().Name, ex.Message },
                                { ex.InnerException.GetType().Name, ex.InnerException.Message }
                            }
                            : new JObject()
                            {
                                { "log", "check service maintenance error" },
                                { ex.GetType().Name, ex.Message },
                            };
                        Debug.Log(log.ToString(Formatting.Indented));
                        break;
                    }
                }
                
                _view.Func_ShowFailedLoadingAssetPopup(request.error, () =>
                {
                    Func_ReloadInitializeScene();
                });
            }

            return false;
        }
        
        private bool Func_CheckLauncherUpdate()
        {
            // System.Version compares numerically by component, so "1.2.0" is below a minimum of
            // "1.10.0" and triggers the update popup, even though it sorts higher as a string.
            var currentVersionString = Application.version;
            var currentVersion = new Version(currentVersionString);

            var serverVersionString = _serviceConfigData.LauncherVersion.MinRequiredVersion;
            var serverVersion = new Version(serverVersionString);

            if (currentVersion < serverVersion)
            {
                _view.Func_ShowRequiredUpdatePopup(() =>
                {
                    Func_LoadUpdate();
                });
                // Returning false keeps Start from loading login; the popup's action switches to
                // the update scene instead.
                return false;
            }

            return true;
        }

        public void Func_Quit()
        {
            Application.Quit();
        }

        private void Func_ReloadInitializeScene()
        {
            // Reloading the scene runs Awake and Start again, so the whole check-and-load sequence
            // starts over.
            SceneManager.LoadScene(currentScene.Name);
        }

        private void Func_LoadUpdate()
        {
            SceneManager.LoadScene(_updateScene.Name);
        }
        
        /// <summary>
        /// Declared async void, so every failure must be caught here; nothing above can observe it.
        /// </summary>
        private async void Func_LoadLogin()
        {
            try
            {
                // Addressables cache operations need Unity's Caching system to be ready first.
                await UniTask.WaitUntil(() => Caching.ready, PlayerLoopTiming.Update);
                await Addressables.CleanBundleCache(null);
                // The true argument lets Addressables release the catalog handle automatically
                // once loading completes.
                await Addressables.LoadContentCatalogAsync(ExternalCatalog, true);
                await Addressables.InitializeAsync();

                // The size handle is released right after it is read, because only the number is
                // needed.
                var sizeHandle = Addressables.GetDownloadSizeAsync("login");
                var size = await sizeHandle;
                Addressables.Release(sizeHandle);

                // A size of zero means the "login" dependencies are already cached, so the loading
                // UI and download are skipped.
                if (size > 0)
                {
                    _view.Func_SetLoadingBar(0f);
                    // The bar is reset, then one frame and a short delay pass before the download
                    // starts, so the empty bar is drawn and visible first.
                    await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
                    _view.Func_ShowLoadingUI();
                    await UniTask.Delay(500);

                    var downloadHandle = Addressables.DownloadDependenciesAsync("login");

                    while (!downloadHandle.IsDone)
                    {
                        // Percent runs from 0 to 1, which is the same scale the loading bar takes;
                        // for example, 0.5 means half the bytes are in.
                        var progress = downloadHandle.GetDownloadStatus().Percent;
                        _view.Func_SetLoadingBar(progress);
                        await UniTask.Yield();
                    }

                    // The bar is only forced to full on success; on failure it keeps its last
                    // value.
                    if (downloadHandle.Status == AsyncOperationStatus.Succeeded)
                    {
                        _view.Func_SetLoadingBar(1f);
                    }

                    Addressables.Release(downloadHandle);
                }

                // Loaded additively, so this launcher scene stays loaded alongside login.
                await GP_AddressablesSceneManager.Instance.Func_LoadSceneAsync(
                    "login",
                    loadSceneMode: LoadSceneMode.Additive
                );
            }
            catch (Exception ex)
            {
                switch (ex)
                {
                    case OperationException operationEx:
                    {
                        JObject log = operationEx.InnerException != null
                            ? new JObject()
                            {
                                { "log", "init addresable error" },
                                { operationEx.GetType().Name, operationEx.Message },
                                { ex.InnerException.GetType().Name, ex.InnerException.Message }
                            }
                            : new JObject()
                            {
                                { "log", "init addresable error" },
                                { operationEx.GetType().Name, operationEx.Message },
                            };
                        Debug.Log(log.ToString(Formatting.Indented));
                        break;
                    }
                    default:
                    {
                        JObject log = ex.InnerException != null
                            ? new JObject()
                            {
                                { "log", "init addresable error" },
                                { ex.GetType().Name, ex.Message },
                                { ex.InnerException.GetType().Name, ex.InnerException.Message }
                            }
                            : new JObject()
                            {
                                { "log", "init addresable error" },
                                { ex.GetType().Name, ex.Message },
                            };
                        Debug.Log(log.ToString(Formatting.Indented));
                        break;
                    }
                }
                
                // Here the popup shows the exception message, whereas the maintenance path shows
                // the web request's error text.
                _view.Func_ShowFailedLoadingAssetPopup(ex.Message, () =>
                {
                    Func_ReloadInitializeScene();
                });
            }
        }
    }
}
