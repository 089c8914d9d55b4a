/*
 * Runs the update flow. It fetches app metadata from a URL built from the remote app version and
 * keeps the first entry that the filter settings let through. It then asks the user to confirm the
 * download, shows progress and, once the file is ready, offers to run the installer elevated and
 * quit. Failures go to Func_FailDownload, whose popups retry by reloading the current scene, while
 * Func_ExitUpdate returns to the previous scene.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using System;
using Allavex.Framework.Core;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.DataFiltering;
using UnityEngine.Networking;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;
using System.IO;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

using Allavex.Framework.Platforms.Windows;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_UpdateController : MonoBehaviour
    {
        [SerializeField]
        private GP_UpdateView _view;

        [SerializeField]
        private GP_JsonFilterSettings _launcherFilterSettings;

        [SerializeField]
        private GP_AppDownloader _appDownloader;

        [SerializeField]
        private SceneReference _prevScene;

        [SerializeField]
        private SceneReference _currentScene;

        /// <summary>
        /// The remote app version is read when the instance is created, so the URL is fixed for
        /// this object's lifetime.
        /// </summary>
        private readonly string AppDataUrl = $"https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client/{GP_BuildInfo.RemoteAppVersion}/metadata/Apps.json";

        private void Awake()
        {
        }

        private async void Start()
        {
            await LocalizationSettings.InitializationOperation;

            try
            {
                AppData launcherAppData = await Func_GetLauncherAppData();
                // A null result means the response carried no Data, and in that case no popup is
                // shown at all.
                if (launcherAppData != null)
                {
                    string downloadSizeString = GP_Utility.FormatFileSize((ulong)launcherAppData.CurrentPlatformDetailData.Installation.InstallerFileSize);
                    _view.Func_ShowPopupAskFileDownload(downloadSizeString, () =>
                    {
                        _view.Func_ShowDownloadingUI();

                        _view.Func_UpdateDownloadProgress(0);
                        // The four callbacks report progress, report the final result and pass the
                        // downloaded installer's path.
                        _appDownloader.Func_DownloadApp(launcherAppData, 
                            (sender, value) => _view.Func_UpdateDownloadProgress(value),
                            (result) =>
                            {
                                // Success and Failed only hide the downloading UI. NotFound,
                                // NotEnoughFreeSpace and NotMatchFile open a popup whose confirm
                                // action retries.
                                switch (result)
                                {
                                    case AppDownloadResult.Success:
                                        _view.Func_HideDownloadingUI();
                                        break;
                                    case AppDownloadResult.Failed:
                                        _view.Func_HideDownloadingUI();
                                        break;
                                    case AppDownloadResult.NotFound:
                                    case AppDownloadResult.NotEnoughFreeSpace:
                                    case AppDownloadResult.NotMatchFile:
                                        Func_FailDownload(result);
                                        break;
                                }
                            },
                            async path =>
                            {
                                await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
                                _view.Func_ShowPopupInstall(() =>
                                {
                                    Func_InstallLauncher(path);
                                });
                                
                            });
                    });
                }
            }
            catch (Exception e)
            {
                // Fetch, parse and filter errors are reported to the user as NotFound, including
                // an empty filtered list. The download callbacks run later, outside this try.
                Debug.LogException(e);
                Func_FailDownload(AppDownloadResult.NotFound);
            }
        }


        private async UniTask<AppData> Func_GetLauncherAppData()
        {
            using (UnityWebRequest request = UnityWebRequest.Get(AppDataUrl))
            {
                await request.SendWebRequest();

                var apps = JsonConvert.DeserializeObject<APIResponse<AppData[]>>(request.downloadHandler.text).Data;
                if (apps == null)
                {
                    return null;
                }
                else
                {
                    // The array is serialized to JSON, filtered as text, and converted back into
                    // AppData[]. Only index 0 is returned, so an empty result throws here and
                    // Start catches it.
                    var filteredData =
                        _launcherFilterSettings.Func_ExecuteFilter(JsonConvert.SerializeObject(apps));
                    return JsonConvert.DeserializeObject<AppData[]>(JsonConvert.SerializeObject(filteredData))[0];
                }
            }
        }

        private void Func_InstallLauncher(string installerPath)
        {
            if (File.Exists(installerPath))
            {
                try
                {
                    // Shell execution with the "runas" verb asks Windows to start the installer
                    // with elevation. Declining the prompt throws, which is logged, and the app
                    // stays open.
                    Process proccess = Process.Start(new ProcessStartInfo
                    {
                        FileName = installerPath,
                        UseShellExecute = true,
                        Verb = "runas"
                    });

                    // Quits only when a process actually started and is still running, so the
                    // installer is not left without a running process.
                    if (proccess != null && !proccess.HasExited)
                    {
                        Application.Quit();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                Func_FailDownload(AppDownloadResult.NotFound);
            }
        }

        /// <summary>
        /// Each handled result shows its own popup. Any other value shows nothing.
        /// </summary>
        private void Func_FailDownload(AppDownloadResult appDownloadResult)
        {
            if (appDownloadResult == AppDownloadResult.NotEnoughFreeSpace)
            {
                _view.Func_ShowPopupNotEnoughFreeSpace(() => { Func_RetryUpdate(); });
            }
            else if (appDownloadResult == AppDownloadResult.NotMatchFile)
            {
                _view.Func_ShowPopupNotMatchFile(() => { Func_RetryUpdate(); });
            }
            else if (appDownloadResult == AppDownloadResult.NotFound)
            {
                _view.Func_ShowPopupNotFound(() => { Func_RetryUpdate(); });
            }
        }

        public void Func_ExitUpdate()
        {
            SceneManager.LoadScene(_prevScene.Name);
        }

        /// <summary>
        /// Reloading the current scene runs Start again, which refetches the metadata from the
        /// beginning.
        /// </summary>
        public void Func_RetryUpdate()
        {
            SceneManager.LoadScene(_currentScene.Name);
        }
    }
}
