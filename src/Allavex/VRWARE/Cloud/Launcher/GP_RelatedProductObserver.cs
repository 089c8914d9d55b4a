/*
 * Fetches the related-product list for the launcher and passes it on through a response event. The
 * first fetch follows verification of a license whose type equals _licenseType. After that the
 * refresh key fetches again, with a 500 ms pause before the key is accepted again. A locale change
 * fetches with no license check. Each fetch waits for localization to initialize, downloads a JSON
 * file whose path holds the remote app version, deserializes it as
 * APIResponse<RelatedProductData[]> and raises _relatedProductResponseEvent.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.TaskWrappers;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_RelatedProductObserver : MonoBehaviour, GP_IUniUpdate
    {
        private const string RemotePath = @"https://kr1-api-object-storage.nhncloudservice.com/v1/AUTH_<ACCOUNT_ID>/Demo/vrware-cloud/client";

        #region Properties
        /// <summary>
        /// The path includes the remote app version, so each version reads its own
        /// metadata/related_product.json.
        /// </summary>
        public string RelatedProductUrl => $"{RemotePath}/{GP_BuildInfo.RemoteAppVersion}/metadata/related_product.json";
        #endregion

        [SerializeField] private GP_RelatedProductResponseEvent _relatedProductResponseEvent;
        [SerializeField] private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;
        [SerializeField] private string _licenseType;
        [SerializeField] private Key _observeRefreshKey;

        /// <summary>
        /// _initialized is set once any license is verified; _matchedLicenseType is set only when
        /// its type equals _licenseType; _refreshDelay blocks the refresh key for 500 ms after a
        /// press.
        /// </summary>
        private bool _initialized;
        private bool _refreshDelay;

        private bool _matchedLicenseType;

        private void Awake()
        {
            // OnUpdate is driven by this updater rather than by Unity's Update, and OnDestroy
            // removes the target again.
            GP_UniUpdater.AddUpdateTarget(this, 0);

            // 라이센스 인증 완료 이벤트에 등록
            _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnVerifyLicense);
            // 라이센스 인증 엔티티가 이미 로드되어 있으면.
            if (_licenseVerifyBroadcaster.LastLicenseEntity != null)
            {
                // Covers verification that finished before this Awake; the handler unregisters
                // itself, so it still runs only once.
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

            // 라이센스 인증 완료 이벤트에서 해제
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
            if (_refreshDelay)
            {
                return;
            }

            if (!_matchedLicenseType)
            {
                return;
            }

            if (!_initialized)
            {
                return;
            }

            // 갱신 키를 누르면 갱신.
            if (Keyboard.current != null && Keyboard.current[_observeRefreshKey].wasPressedThisFrame)
            {
                Func_Observe();

                _refreshDelay = true;
                // Clears the flag after 500 ms. The wait uses destroyCancellationToken, so once
                // the observer is destroyed the flag is never cleared.
                UniTask.RunOnThreadPool(async () =>
                {
                    await UniTask.Delay(500)
                                 .AttachExternalCancellation(destroyCancellationToken);
                    _refreshDelay = false;
                }, true, destroyCancellationToken);
            }
        }

        private async void Func_OnVerifyLicense(LicenseEntity licenseEntity)
        {
            _initialized = true;

            // Unregistering here makes the handler run once, whether the broadcaster or Awake
            // called it.
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);

            // On a mismatch the refresh key stays inactive, though locale changes still trigger
            // fetches.
            if (_licenseType != licenseEntity.LicenseType)
            {
                return;
            }

            _matchedLicenseType = true;

            // 라이센스 인증 후 바로 하면 API Response 429(Too Many Requests) 발생.
            await UniTask.Delay(300);

            Func_Observe();
        }

        private void Func_OnChangedLocale(UnityEngine.Localization.Locale locale)
        {
            Func_GetRelatedProductData();
        }

        public void Func_Observe()
        {
            Func_GetRelatedProductData();
        }

        private async void Func_GetRelatedProductData()
        {
            await LocalizationSettings.InitializationOperation;

            // `using var` disposes the request when the method returns, after the event has been
            // raised.
            using var webRequest = UnityWebRequest.Get(RelatedProductUrl);

            await webRequest.SendWebRequest()
                            .AttachExternalCancellation(destroyCancellationToken);

            // The downloaded text is parsed as-is into an APIResponse wrapping a
            // RelatedProductData array, and subscribers receive the whole response object.
            APIResponse<RelatedProductData[]> apiResponse = JsonConvert.DeserializeObject<APIResponse<RelatedProductData[]>>(webRequest.downloadHandler.text);

            _relatedProductResponseEvent?.Func_Raise(apiResponse);
        }
    }
}
