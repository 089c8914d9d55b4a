/*
 * Fetches ad metadata JSON from a remote path specific to the app version and raises the parsed
 * response through a serialized event. The first fetch waits for the license broadcaster to report
 * a license whose type matches `_licenseType`. Awake registers with the updater and the
 * broadcaster, and replays any license already verified. Only the first verification is handled,
 * and a matching type triggers a fetch after 300 ms. After that, a press of the refresh key
 * refetches, limited by a 500 ms cooldown flag. A locale change also refetches, without checking
 * the license flags. OnDestroy removes the updater target, the license listener and the locale
 * handler.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.TaskWrappers;
using Allavex.VRWARE.Cloud.Launcher;
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AdsObserver : MonoBehaviour, GP_IUniUpdate
    {

        [SerializeField] private GP_AdsResponseEvent _adsResponseEvent;
        [SerializeField] private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;
        [SerializeField] private string _licenseType;
        [SerializeField] private Key _observeRefreshKey;

        private bool _initialized;
        private bool _refreshDelay;
        private bool _matchedLicenseType;

        private const string RemotePath = "https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_<ACCOUNT_ID>/Demo/vrware-cloud/client";
        /// <summary>
        /// The path includes `RemoteAppVersion`, so each build reads the `ads.json` under its own
        /// version folder.
        /// </summary>
        public string AdsUrl => $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/ads.json";

        private void Awake()
        {
            GP_UniUpdater.AddUpdateTarget(this, 0);
            _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnVerifyLicense);
            // Replaying the last license lets this observer initialize even when verification
            // finished before it woke.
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

        public void OnFixedUpdate()
        {

        }

        public void OnLateUpdate()
        {

        }

        public void OnUpdate()
        {
            // A refresh needs four things: no cooldown running, a matched license, a handled
            // verification, and an attached keyboard. `Keyboard.current` is null when there is
            // none.
            if (!_refreshDelay && _matchedLicenseType && _initialized && Keyboard.current != null && Keyboard.current[_observeRefreshKey].wasPressedThisFrame)
            {
                Func_Observe();
                _refreshDelay = true;
                // The flag is set before the delay starts, so further presses are ignored until it
                // clears 500 ms later. Destroying the object cancels the delay.
                UniTask.RunOnThreadPool(async () =>
                {
                    await UniTask.Delay(500).AttachExternalCancellation(destroyCancellationToken);
                    _refreshDelay = false;
                }, cancellationToken: destroyCancellationToken);
            }
        }

        private async void Func_OnVerifyLicense(LicenseEntity licenseEntity)
        {
            _initialized = true;
            // Unregistering here means only the first verification counts, whether it arrives live
            // or through the replay in Awake.
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);
            // On a mismatch `_initialized` is still true, but no fetch happens and the refresh key
            // stays disabled.
            if (_licenseType == licenseEntity.LicenseType)
            {
                _matchedLicenseType = true;
                await UniTask.Delay(300);
                Func_Observe();
            }
        }

        private void Func_OnChangedLocale(UnityEngine.Localization.Locale locale)
        {
            Func_GetAdsData();
        }

        public void Func_Observe()
        {
            Func_GetAdsData();
        }

        private async void Func_GetAdsData()
        {
            // 다국어 호출을 위해 대기
            await LocalizationSettings.InitializationOperation;
            // The request is disposed by the `using` block after the event is raised. The body is
            // read as text and deserialized into an `APIResponse` holding an `AdsData` array.
            var webRequest = UnityWebRequest.Get(AdsUrl);
            using (webRequest)
            {
                await webRequest.SendWebRequest();
                var adsResponseEntity = JsonConvert.DeserializeObject<APIResponse<AdsData[]>>(webRequest.downloadHandler.text);
                _adsResponseEvent?.Func_Raise(adsResponseEntity);
            }
        }
    }
}
