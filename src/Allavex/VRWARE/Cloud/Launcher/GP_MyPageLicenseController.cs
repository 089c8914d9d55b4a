/*
 * Fetches the member's license details and pushes them into GP_MyPageLicenseView. It learns the
 * member from a user information broadcaster and the license type from a verification broadcaster;
 * both are subscribed in Awake and released in OnDestroy. A fetch starts after the first
 * verification if its type equals _licenseType. After that, each refresh key press fetches again,
 * at most once per half second. Every locale change also fetches, whether or not the type matched.
 * Failures are logged and switch the view to its error state.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.TaskWrappers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_MyPageLicenseController : MonoBehaviour, GP_IUniUpdate
    {
        [SerializeField]
        private GP_MyPageLicenseView _view;

        [SerializeField]
        private GP_UserInformationBroadcaster _userInformationBroadcaster;
        
        [SerializeField]
        private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;
        
        [SerializeField]
        private string _licenseType;
        
        [SerializeField]
        private Key _observeRefreshKey;

        private UserInformation _userInformation;
        
        /// <summary>
        /// _initialized is set by the first verification event, and _matchedLicenseType is set when
        /// that event's type equals _licenseType. _refreshDelay blocks the refresh key while a
        /// half-second cooldown runs.
        /// </summary>
        private bool _initialized = false;
        private bool _refreshDelay = false;
        private bool _matchedLicenseType = false;
        
        private void Awake()
        {
            // OnUpdate is driven by GP_UniUpdater, not by a Unity Update message, so this
            // registration is what makes the refresh key work.
            GP_UniUpdater.AddUpdateTarget(this, 0);
            _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnVerifyLicense);
            _userInformationBroadcaster.Func_RegisterListener(Func_OnUserInformation);
        }

        private void Start()
        {
            LocalizationSettings.SelectedLocaleChanged += Func_OnChangedLocale;
        }

        private void OnDestroy()
        {
            GP_UniUpdater.RemoveUpdateTarget(this);
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);
            _userInformationBroadcaster.Func_UnregisterListener(Func_OnUserInformation);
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
            if (!_refreshDelay && _matchedLicenseType && _initialized && Keyboard.current != null && Keyboard.current[_observeRefreshKey].wasPressedThisFrame)
            {
                Func_Observe();
                // The flag is raised before the delay task starts, so presses in the following
                // frames are ignored until the task clears it.
                _refreshDelay = true;
                UniTask.RunOnThreadPool(async () =>
                {
                    await UniTask.Delay(500).AttachExternalCancellation(destroyCancellationToken); // 0.5초 delay
                    _refreshDelay = false;
                }, true, destroyCancellationToken);
            }
        }

        private async void Func_OnVerifyLicense(LicenseEntity licenseEntity)
        {
            _initialized = true;
            // Because the listener unsubscribes here, only the first verification result counts;
            // later verifications neither fetch nor change the flags.
            _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnVerifyLicense);
            if (_licenseType == licenseEntity.LicenseType)
            {
                _matchedLicenseType = true;
                await UniTask.Delay(300);
                Func_Observe();
            }
        }

        private void Func_OnUserInformation(UserInformation userInformation)
        {
            _userInformation = userInformation;
        }

        /// <summary>
        /// Refetches because the view reads its localized patterns at update time; this does not
        /// check _matchedLicenseType.
        /// </summary>
        private void Func_OnChangedLocale(Locale locale)
        {
            Func_GetMyPageLicense();
        }

        public void Func_Observe()
        {
            Func_GetMyPageLicense();
        }

        private async void Func_GetMyPageLicense()
        {
            // localization 설정이 초기화 된 것을 보장해야 합니다.
            await LocalizationSettings.InitializationOperation;
            
            try
            {
                // If no user information has arrived yet, _userInformation is null; the resulting
                // exception is caught below, just like a failed request.
                var (currentLicense, licenseHistories) = await GP_ApiSelector.Service.Func_MyPageLicenseAsync(_userInformation.Member.MemberEmail);
                _view.Func_UpdateMyPageLicense(currentLicense, licenseHistories);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                _view.Func_SetFailedGetLicense();
            }
        }
    }
}
