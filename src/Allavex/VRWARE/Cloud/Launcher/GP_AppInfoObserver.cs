/*
 * Builds the launcher's app catalogue and works out, for each app, whether this Windows machine
 * still needs it installed or updated or can launch it now. The first load waits for the license
 * broadcaster's first verification. After that the catalogue loads again on a locale change or
 * when the refresh key is pressed. Each load downloads the base app list and the list for the
 * current locale, then merges the locale data into the matching apps by Id. It then probes the
 * Windows registry and files to fill in each app's local state and launch command, and raises the
 * apps response event.
 */
using System;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Allavex.Framework.TaskWrappers;
using Allavex.Framework.Core;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Allavex.VRWARE.Cloud.Launcher;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using Microsoft.Win32;
using System.Linq;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppInfoObserver : MonoBehaviour, GP_IUniUpdate
    {
        /// <summary>
        /// Raised with the merged and state-filled app list at the end of every catalogue load.
        /// </summary>
        [SerializeField] GP_AppInfoResponseEvent appInfoResponseEvent;
        [SerializeField] GP_AppsResponseEvent appsResponseEvent;

        private const string RemotePath = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/client";
        /// <summary>
        /// Both metadata URLs sit under the same remote root and build version, so the base list
        /// and its translations come from one release folder.
        /// </summary>
        public string AppsUrl => $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/Apps.json";
        public string AppsLangUrl => $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/langs/{LocalizationSettings.SelectedLocale.Identifier.CultureInfo.Name}.json";

        public const string AppInfoUrl_Ver1_ko = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/dev-res/AppInfo_ko-kr.json";
        public const string AppInfoUrl_Ver1_en = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/dev-res/AppInfo_en-us.json";
        public const string AppInfoUrl_Ver2_ko = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/dev-res/AppInfo_ko-kr_ver2.json";
        public const string AppInfoUrl_Ver2_en = "https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud/dev-res/AppInfo_en-us_ver2.json";

        private const string RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        [SerializeField] Key observeRefreshKey;

        [SerializeField] GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;

        /// <summary>
        /// Set only by the first license verification; until then the refresh key is ignored.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// True for 500 ms after a refresh-key load, so holding or repeating the key cannot queue
        /// loads every frame.
        /// </summary>
        private bool refreshDelay = false;

        private void Awake()
        {
            GP_UniUpdater.AddUpdateTarget(this);
            // When a license was already verified before this component woke, it is handled at
            // once, so an event raised earlier is not missed.
            _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnVerifyLicense);
            if (_licenseVerifyBroadcaster.LastLicenseEntity != null)
            {
                Func_OnVerifyLicense(_licenseVerifyBroadcaster.LastLicenseEntity);
            }
        }

        private void Start()
        {
            LocalizationSettings.SelectedLocaleChanged += Func_OnChangedLocale;
        }

        private void OnDestroy()
        {
            GP_UniUpdater.RemoveUpdateTarget(this);
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);
            LocalizationSettings.SelectedLocaleChanged -= Func_OnChangedLocale;
        }



        public void OnUpdate()
        {
            if (!refreshDelay && initialized)
            {
                if(Keyboard.current != null && Keyboard.current[observeRefreshKey].wasPressedThisFrame)
                {
                    Func_Observe();

                    refreshDelay = true;
                    // The reset runs on the thread pool with the destroy token, so destroying the
                    // object cancels the pending reset.
                    _ = UniTask.RunOnThreadPool(async () =>
                    {
                        await UniTask.Delay(500).AttachExternalCancellation(destroyCancellationToken);
                        refreshDelay = false;
                        return;
                    }, true, destroyCancellationToken);
                }
            }
        }

        public void OnFixedUpdate()
        {
        }

        public void OnLateUpdate()
        {
        }

        /// <summary>
        /// Handles only the first verification, because the listener removes itself. It then
        /// enables the refresh key and loads the catalogue after a 300 ms wait.
        /// </summary>
        private async void Func_OnVerifyLicense(LicenseEntity licenseEntity)
        {
            initialized = true;

            // 비인가 이벤트 구독 해지
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);

            await UniTask.Delay(300);


            Func_Observe();
        }

        private void Func_OnChangedLocale(Locale locale)
        {
            Func_GetAppInfoWithLocale();
        }

        public void Func_Observe()
        {
            Func_GetAppInfoWithLocale();
        }

        private async void Func_GetAppInfoWithLocale()
        {
            // Localization must be ready before the URLs are built, because the language file's
            // name comes from the selected locale's culture, for example "ko-KR.json".
            await LocalizationSettings.InitializationOperation;
            


            using UnityWebRequest appsWR = UnityWebRequest.Get(AppsUrl);
            await appsWR.SendWebRequest();
            APIResponse<AppData[]> appsResponse = JsonConvert.DeserializeObject<APIResponse<AppData[]>>(appsWR.downloadHandler.text);


            // 로컬라이징 텍스트를 불러오는 다운로드 작업
            using UnityWebRequest appsLangWR = UnityWebRequest.Get(AppsLangUrl);
            await appsLangWR.SendWebRequest();

            // Language entries overwrite matching base entries property by property. Entries whose
            // Id is missing from the base list are dropped.
            APIResponse<AppData[]> langResponse = JsonConvert.DeserializeObject<APIResponse<AppData[]>>(appsLangWR.downloadHandler.text);

            // 기존 앱 데이터에 로컬라이징 데이터 덮어쓰기
            foreach (var newData in langResponse.Data)
            {
                for (int i = 0; i < appsResponse.Data.Length; i++)
                {
                    if (appsResponse.Data[i].Id == newData.Id)
                    {
                        // Both records go through JObject so that only the fields the language
                        // file carries replace base values. Null tokens are ignored by the default
                        // merge settings, and arrays are unioned rather than replaced. Example:
                        // base {Id:"a", Name:"X", Tags:["vr"]} merged with {Id:"a", Name:"Y",
                        // Tags:["edu"]} gives Name "Y" and Tags ["vr","edu"].
                        JObject current = JObject.FromObject(appsResponse.Data[i]);
                        JObject adding = JObject.FromObject(newData);
                        current.Merge(adding ,new JsonMergeSettings
                        {
                            MergeArrayHandling = MergeArrayHandling.Union
                        });

                        appsResponse.Data[i] = current.ToObject<AppData>();

                        // Stops at the first base app with this Id, so a duplicate Id later in the
                        // base list never receives the translation.
                        break;
                    }
                }
            }

            foreach(AppData app in appsResponse.Data)
            {
                Func_UpdateLocalAppState(app);
            }

            appsResponseEvent?.Func_Raise(appsResponse);
        }


        private void Func_UpdateLocalAppState(AppData appData)
        {
            // Only the detail entry for the platform this build runs on is used. Apps with no such
            // entry keep their downloaded state untouched.
            AppData.AppDetailData appDetailData = appData.PlatformDetails.Find(detail => detail.Platform == GP_Utility.Platform());

            if (appDetailData == null)
            {
                return;
            }

            if (appDetailData.Platform == RuntimePlatform.WindowsPlayer)
            {
                Func_SetWindowsCommand(appDetailData);
            }
        }

        private void Func_SetWindowsCommand(AppData.AppDetailData appDetailData)
        {
            if (appDetailData.Platform != RuntimePlatform.WindowsPlayer)
            {
                throw new PlatformNotSupportedException();
            }
            try
            {
                // An app with no executable file name is treated as one launched through a
                // registered URI protocol. Any other app is located on disk through its registry
                // entry.
                if (string.IsNullOrEmpty(appDetailData?.Execution?.AppFileName))
                {
                    Func_SetWindowsLocalUriProtocolCommand(appDetailData);
                }
                else
                {
                    Func_SetWindowsLocalAppFileCommand(appDetailData);
                }
            }
            catch (Exception e)
            {
                // A registry or file error for one app is logged and swallowed, so the other apps
                // in the loop are still processed.
                Debug.LogException(e);
            }
        }


        private void Func_SetWindowsLocalAppFileCommand(AppData.AppDetailData appDetailData)
        {
            // The 32-bit registry view is searched first, then the 64-bit view. A view that lacks
            // the key or a usable folder moves on to the next one, while a decisive result ends
            // the loop.
            RegistryView[] views = new RegistryView[2] { RegistryView.Registry32, RegistryView.Registry64 };

            foreach (RegistryView view in views)
            {
                using RegistryKey registryHive = RegistryKey.OpenBaseKey(appDetailData.Registry.Hive, view);

                // The key path is RelativePath joined with Key when a relative path is given, or
                // Key alone otherwise.
                string registryKeyPath = appDetailData.Registry.RelativePath == null 
                    ? appDetailData.Registry.Key 
                    : Path.Combine(appDetailData.Registry.RelativePath, appDetailData.Registry.Key).Trim();

                using RegistryKey registryKey = registryHive.OpenSubKey(registryKeyPath);

                if (registryKey == null)
                {
                    // Only a None state is changed, so a state already set is left as it is.
                    if (appDetailData.LocalAppState == AppState.None)
                    {
                        appDetailData.LocalAppState = AppState.Install;
                    }
                    continue;
                }
                object folderValue = registryKey.GetValue("InstallLocation");
                
                if (folderValue == null)
                {
                    // Falls back to the icon path when no install folder is recorded. That value
                    // usually points at the executable itself, so it needs the clean-up below.
                    folderValue = registryKey.GetValue("DisplayIcon");
                }

                if (folderValue == null || string.IsNullOrEmpty(folderValue.ToString()))
                {
                    if (appDetailData.LocalAppState == AppState.None)
                    {
                        appDetailData.LocalAppState = AppState.Install;
                    }
                    continue;
                }

                string folderPath = folderValue.ToString().Replace("\"", "");

                if (folderPath.Contains(','))
                {
                    // Drops an icon index, for example "C:\App\app.exe,0" becomes
                    // "C:\App\app.exe".
                    folderPath = folderPath.Split(',', StringSplitOptions.None)[0];
                }

                // When the value names the executable itself, its folder is used instead. So
                // "C:\App\app.exe" and "C:\App" both lead to "C:\App\app.exe".
                if (Path.GetFileName(folderPath) == appDetailData.Execution.AppFileName)
                {
                    folderPath = Directory.GetParent(folderPath).FullName;
                }

                string appFilePath = Path.Combine(folderPath, appDetailData.Execution.AppFileName);


                if (!File.Exists(appFilePath))
                {
                    // The registry points at a folder without the executable, so the app needs
                    // reinstalling. The other view is not checked.
                    appDetailData.LocalAppState = AppState.Install;
                    break;
                }

                // SupportType 이 Managed 인 경우, 자체 업데이트를 확인해야 하기 때문에 별도의 패치 확인 과정을 거친다.
                if (appDetailData.SupportType == AppData.SupportType.Managed)
                {
                    object uninstallerPathObject = registryKey.GetValue("UninstallString");
                    if (uninstallerPathObject != null)
                    {
                        // Stored without quotes so that it can be passed straight to the
                        // uninstaller as a file path.
                        appDetailData.LocalUninstallFilePath = uninstallerPathObject.ToString().Replace("\"","").Trim();
                    }    

                    string fileHash = null;

                    // File Hash
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    {
                        using (var fs = System.IO.File.OpenRead(appFilePath))
                        {
                            // Produces lowercase hex without dashes, for example "9E-10" becomes
                            // "9e10". The expected hash must use the same form to compare equal.
                            fileHash = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                        }
                    }

                    if (fileHash != appDetailData.Execution.AppFileHash)
                    {
                        // Any difference in content from the published build means an update, even
                        // when the version string still matches.
                        appDetailData.LocalAppState = AppState.Update;
                        break;
                    }

                    System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(appFilePath);

                    if(fileVersionInfo.ProductVersion != appDetailData.Execution.AppVersion)
                    {
                        appDetailData.LocalAppState = AppState.Update;
                        break;
                    }

                    // Only a Managed app with matching hash and version reaches Latest, and only
                    // then does it get a file-path launch command.
                    appDetailData.LocalAppState = AppState.Latest;
                    appDetailData.LocalExecutionCommand = appFilePath;
                    appDetailData.LocalCommandType = AppData.CommandType.FilePath;

                    break;
                }

                if (appDetailData.SupportType == AppData.SupportType.External)
                {
                    // An External app is treated as current once its executable exists; no hash or
                    // version check is made.
                    appDetailData.LocalAppState = AppState.Latest;
                    appDetailData.LocalExecutionCommand = appFilePath;
                    appDetailData.LocalCommandType = AppData.CommandType.FilePath;
                    break;
                }
                // Support types other than Managed and External fall through to Install and keep
                // searching the next view.
                if (appDetailData.LocalAppState == AppState.None)
                {
                    appDetailData.LocalAppState = AppState.Install;
                }
            }
        }

        private void Func_SetWindowsLocalUriProtocolCommand(AppData.AppDetailData appDetailData)
        {
            // Without a protocol there is nothing to launch, so the app stays installable.
            if(string.IsNullOrEmpty(appDetailData.Registry.UriProtocol))
            {
                appDetailData.LocalAppState = AppState.Install;
                appDetailData.LocalCommandType = AppData.CommandType.UriProtocol;
                return;
            }


            RegistryView[] views = new RegistryView[2] { RegistryView.Registry32, RegistryView.Registry64 };

            foreach (RegistryView view in views)
            {
                using RegistryKey registryHive = RegistryKey.OpenBaseKey(appDetailData.Registry.Hive, view);

                string registryKeyPath = appDetailData.Registry.RelativePath == null
                    ? appDetailData.Registry.Key
                    : Path.Combine(appDetailData.Registry.RelativePath, appDetailData.Registry.Key).Trim();

                using RegistryKey registryKey = registryHive.OpenSubKey(registryKeyPath);

                if (registryKey == null)
                {
                    // A missing key in the 32-bit view is not final, because the 64-bit view can
                    // still turn the state into Latest.
                    appDetailData.LocalAppState = AppState.Install;
                    appDetailData.LocalCommandType = AppData.CommandType.UriProtocol;
                    continue;
                }

                appDetailData.LocalAppState = AppState.Latest;
                // The launch command is the protocol string itself, and finding the registry key
                // is the only sign of installation.
                appDetailData.LocalExecutionCommand = appDetailData.Registry.UriProtocol;
                appDetailData.LocalCommandType = AppData.CommandType.UriProtocol;
                break;
            }
        }





    }
}
