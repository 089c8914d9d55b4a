/*
 * Fetches the manuals JSON for the current remote app version and raises it on the manuals
 * response event. The first fetch runs 300 ms after the license broadcaster reports a license
 * whose type matches _licenseType. After that, a fetch runs on every locale change. When the
 * license matched, pressing the refresh key also fetches, with a 500 ms cooldown flag.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.TaskWrappers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_ManualsObserver : MonoBehaviour, GP_IUniUpdate
    {
        #region Constanct & Readonly Value

        /// <summary>
        /// 매뉴얼 정보 주소
        /// </summary>
        public string ManualsUrl => $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/manuals.json";

        /// <summary>
        /// VRWARE Download Home V2 오브젝트 스토리지 경로
        /// </summary>
        private const string RemotePath = "https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud/client";

        #endregion

        #region Serialized Fields

        [SerializeField] private GP_ManualsResponseEvent _manualsResponseEvent;
        [SerializeField] private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;
        /// <summary>
        /// Compared with LicenseEntity.LicenseType by plain string equality, so the text must match
        /// exactly.
        /// </summary>
        [SerializeField] private string _licenseType;
        [SerializeField] private Key _observeRefreshKey;

        #endregion

        #region Private Fields

        private bool _initialized;

        /// <summary>
        /// Set for the 500 ms after a key refresh; further presses are ignored while it is set.
        /// </summary>
        private bool _refreshDelay;
        private bool _matchedLicenseType;

        #endregion

        #region Unity Methods

        private void Awake()
        {
            GP_UniUpdater.AddUpdateTarget(this);

            _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnVerifyLicense);

            var l = _licenseVerifyBroadcaster.LastLicenseEntity;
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

        #endregion

        #region Implementation Interface - GP_IUniUpdate
        
        public void OnFixedUpdate()
        {
        }

        public void OnLateUpdate()
        {
        }

        public void OnUpdate()
        {
            // Requires all of these: no cooldown, a matched license, a license report received, a
            // keyboard present, and the key pressed this frame.
            if (!_refreshDelay && _matchedLicenseType && _initialized && Keyboard.current != null && Keyboard.current[_observeRefreshKey].wasPressedThisFrame)
            {
                Func_Observe();
                _refreshDelay = true;

                // The cooldown delay carries the destroy token, so destroying the component
                // cancels the wait before the flag is reset.
                UniTask.RunOnThreadPool(async () =>
                {
                    await UniTask.Delay(500, ignoreTimeScale: false, PlayerLoopTiming.Update).AttachExternalCancellation(destroyCancellationToken);
                    _refreshDelay = false;
                }, true, destroyCancellationToken);
            }
        }

        #endregion

        #region Event Handler

        private async void Func_OnVerifyLicense(LicenseEntity licenseEntity)
        {
            _initialized = true;
            // The handler removes itself, so only the first report counts. If that first type does
            // not match, key refresh stays disabled for this component's lifetime.
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);

            if (_licenseType == licenseEntity.LicenseType)
            {
                _matchedLicenseType = true;
                await UniTask.Delay(300);
                Func_Observe();
            }
        }

        /// <summary>
        /// Refetches on any locale change without checking _initialized or _matchedLicenseType.
        /// </summary>
        private void Func_OnChangedLocale(UnityEngine.Localization.Locale locale)
        {
            Func_GetManualsData();
        }

        #endregion

        #region Additional Methods

        public void Func_Observe()
        {
            Func_GetManualsData();
        }

        private async void Func_GetManualsData()
        {
            // Every fetch, whichever trigger started it, waits for localization initialization
            // before sending the request.
            await LocalizationSettings.InitializationOperation;

            using UnityWebRequest manualsRequest = UnityWebRequest.Get(ManualsUrl);

            await manualsRequest.SendWebRequest().ToUniTask();

            var manualsJson = manualsRequest.downloadHandler.text;
            // The body text is parsed as APIResponse<ManualsData[]>. The null-conditional skips
            // raising when the event field is null.
            var manualsRes = JsonConvert.DeserializeObject<APIResponse<ManualsData[]>>(manualsJson);

            _manualsResponseEvent?.Func_Raise(manualsRes);
        }

        #endregion
    }
}
