/*
 * Loads the signed-in member's credit data into the credit view, and opens the charge page the
 * view requests when its URL passes GP_Utility.IsWebUrl. User information is cached from its
 * broadcaster. The license broadcaster gates the first load, which runs 300 ms after a report
 * whose type equals _licenseType. Later loads follow every locale change and, after a matched
 * license, the refresh key with a 500 ms cooldown.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.TaskWrappers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_MyPageCreditController : MonoBehaviour, GP_IUniUpdate
    {
        [SerializeField] private GP_MyPageCreditView _view;
        [SerializeField] private GP_UserInformationBroadcaster _userInformationBroadcaster;
        [SerializeField] private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;
        [SerializeField] private string _licenseType;
        [SerializeField] private Key _observeRefreshKey;

        /// <summary>
        /// Set only by the user information broadcaster. It stays null until that event fires, and
        /// every credit request reads it.
        /// </summary>
        private UserInformation _userInformation;

        private bool _initialized;

        private bool _refreshDelay;
        private bool _matchedLicenseType;

        private void Awake()
        {
            GP_UniUpdater.AddUpdateTarget(this);

            _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnVerifyLicense);
            _userInformationBroadcaster.Func_RegisterListener(Func_OnUserInformation);

            _view.OnCreditChargeEvent += Func_OpenCreditCharge;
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

            _view.OnCreditChargeEvent -= Func_OpenCreditCharge;
        }

        #region Implementation Interface - GP_IUniUpdate

        public void OnFixedUpdate()
        {
        }

        public void OnLateUpdate()
        {
        }

        public void OnUpdate()
        {
            // A refresh needs a license report received and matched, no cooldown, a keyboard, and
            // the key pressed this frame.
            if (!_refreshDelay && _matchedLicenseType && _initialized && Keyboard.current != null && Keyboard.current[_observeRefreshKey].wasPressedThisFrame)
            {
                Func_Observe();
                _refreshDelay = true;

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
            // Only the first license report is handled. A non-matching first report leaves key
            // refresh disabled for this component's lifetime.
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

        private void Func_OnChangedLocale(UnityEngine.Localization.Locale locale)
        {
            // Locale changes reload regardless of license state, so a request may run before user
            // information has arrived.
            Func_GetMyPageCredit();
        }

        #endregion

        #region Additional Methods

        public void Func_Observe()
        {
            Func_GetMyPageCredit();
        }

        private async void Func_GetMyPageCredit()
        {
            await LocalizationSettings.InitializationOperation;

            try
            {
                // Sends the member email with the arguments 20 and 0. Item1 and Item2 of the
                // result go to the view along with the member nickname.
                var creditResult = await GP_ApiSelector.Service.Func_MyPageCreditAsync(_userInformation.Member.MemberEmail, 20, 0);
                _view.Func_UpdateMyPageCredit(_userInformation.Member.MemberNickname, creditResult.Item1, creditResult.Item2);
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and the view switches to its failed state. This includes a
                // null _userInformation or Member before user data arrives.
                Debug.LogException(ex);
                _view.Func_SetFailedGetCredit();
            }
        }

        private void Func_OpenCreditCharge(string url)
        {
            // A rejected URL is ignored here without any log.
            if (GP_Utility.IsWebUrl(url))
            {
                Application.OpenURL(url);
            }
        }
        #endregion
    } 
}
