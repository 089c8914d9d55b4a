/*
 * Runs the login screen. Start restores the saved ID and password and the state of the save
 * toggles into GP_LoginView. Func_Login sends the typed credentials through
 * GP_ApiSelector.Service, checks the "vrware365" and "cloud" licenses, and updates the saved
 * credentials from the toggles. It then picks one license and enters a mode. Either enter method
 * stamps the license type, passes _member and _license to _userInformationController, downloads
 * the "launcher" Addressables dependencies and loads that scene in place of the current one. The
 * two group-login methods take a fixed account and check a single license instead.
 */
using System;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Cryptography;
using Allavex.Framework.Core;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_LoginController : MonoBehaviour
    {
        private const string ID_SAVE_KEY = "user_save_id";
        private const string PW_SAVE_KEY = "user_save_pw";

        [SerializeField] private GP_LoginView _loginView;
        [SerializeField] private GP_UserInformationController _userInformationController;

        [SerializeField] private string _cloudGroup;
        [SerializeField] private string _365Group;

        /// <summary>
        /// These fields are set by a login method and read by Func_EnterCloud and Func_Enter365, so
        /// the enter methods assume a login has already finished.
        /// </summary>
        private MemberEntity _member;
        private LicenseEntity _license;

        [Header("- 로그인 실패 메시지")]
        [SerializeField] private LocalizedString _localeLoginFailNotMatchEntry = new LocalizedString();
        [SerializeField] private LocalizedString _localeLoginErrorNetworkEntry = new LocalizedString();
        [SerializeField] private LocalizedString _localeLoginErrorRequestEntry = new LocalizedString();

        [Header("- URL")]
        [SerializeField] private string _findIDUrl;
        [SerializeField] private string _findPWUrl;
        [SerializeField] private string _signUpUrl;

        public async void Func_LoginAllGroup()
        {
            // Logs in with the fixed account given as literals, passing false as the third
            // argument where Func_Login passes true. The license is then checked under the
            // "metatree" product key.
            var member = await GP_ApiSelector.Service.Func_LoginAsync("test.user@company.example", "PASSWORD_PLACEHOLDER", false);
            _member = member;

            var license = await GP_ApiSelector.Service.Func_VerifyLicenseAsync(_member.MemberIdx, "metatree");
            _license = license;

            // A null AllScope counts as false. Only an explicit true shows the group choice;
            // otherwise the login UI is hidden and the cloud mode is entered directly.
            if (_license.AllScope.HasValue && _license.AllScope.Value)
            {
                _loginView.Func_HideLoginUI();
                _loginView.Func_ShowGroupSelectUI();
            }
            else
            {
                _loginView.Func_HideLoginUI();
                Func_EnterCloud();
            }
        }

        public async void Func_LoginOnly365Group()
        {
            var member = await GP_ApiSelector.Service.Func_LoginAsync("test1@company.example", "PASSWORD_PLACEHOLDER", false);
            _member = member;

            var license = await GP_ApiSelector.Service.Func_VerifyLicenseAsync(_member.MemberIdx, "metatree");
            _license = license;

            if (_license.AllScope.HasValue && _license.AllScope.Value)
            {
                _loginView.Func_HideLoginUI();
                _loginView.Func_ShowGroupSelectUI();
            }
            else
            {
                _loginView.Func_HideLoginUI();
                // Same flow as Func_LoginAllGroup with another fixed account, except that a
                // non-AllScope license enters the 365 mode.
                Func_Enter365();
            }
        }

        public async void Func_EnterCloud()
        {
            // This overwrites LicenseType on the shared _license object before handing it on,
            // whichever product key that license was fetched with.
            _license.LicenseType = "cloud";
            _userInformationController.Func_InitializeUserInformation(_member, _license);

            // With the second argument true the download handle is released on completion. The
            // scene load waits for the download, and Single mode unloads the login scene.
            await Addressables.DownloadDependenciesAsync("launcher", true);
            await GP_MonoSingleton<GP_AddressablesSceneManager>.Instance.Func_LoadSceneAsync
            (
                key: "launcher",
                activateOnLoad: true,
                loadSceneMode: LoadSceneMode.Single,
                createTemporaryHandle: false,
                priority: 100,
                sceneReleaseMode: SceneReleaseMode.ReleaseSceneWhenSceneUnloaded
            );
        }

        public async void Func_Enter365()
        {
            _license.LicenseType = "vrware365";
            _userInformationController.Func_InitializeUserInformation(_member, _license);

            await Addressables.DownloadDependenciesAsync("launcher", true);
            await GP_MonoSingleton<GP_AddressablesSceneManager>.Instance.Func_LoadSceneAsync
            (
                key: "launcher",
                activateOnLoad: true,
                loadSceneMode: LoadSceneMode.Single,
                createTemporaryHandle: false,
                priority: 100,
                sceneReleaseMode: SceneReleaseMode.ReleaseSceneWhenSceneUnloaded
            );
        }

        private void Start()
        {
            _loginView.Func_ShowLoginUI();
            // Each toggle starts on when its PlayerPrefs key exists, so a saved password shows as
            // an already checked box.
            _loginView.Func_SetSaveToggle(PlayerPrefs.HasKey(ID_SAVE_KEY), PlayerPrefs.HasKey(PW_SAVE_KEY));
            Func_LoadUserInputID();
            Func_LoadUserInputPW();
        }

        public async void Func_Login()
        {
            // UI input is blocked while the requests run, so repeated clicks cannot start a second
            // login.
            _loginView.Func_SetBlocksRaycasts(false);
            try
            {
                var member = await GP_ApiSelector.Service.Func_LoginAsync(_loginView.ID, _loginView.PW, true);
                _member = member;

                // Both licenses are fetched before any branching. A throw from either call skips
                // the saving below and goes straight to the catch.
                var license365 = await GP_ApiSelector.Service.Func_VerifyLicenseAsync(_member.MemberIdx, "vrware365");
                var license = await GP_ApiSelector.Service.Func_VerifyLicenseAsync(_member.MemberIdx, "cloud");

                Debug.Log(JsonConvert.SerializeObject(license365, Formatting.Indented));
                Debug.Log(JsonConvert.SerializeObject(license, Formatting.Indented));

                // Saved credentials change only after login and both license calls succeed, so a
                // failed attempt keeps what was stored before.
                if (_loginView.IsSaveID)
                {
                    Func_SaveUserInputID();
                }
                else
                {
                    Func_DeleteUserInputID();
                }

                if (_loginView.IsSavePW)
                {
                    Func_SaveUserInputPW();
                }
                else
                {
                    Func_DeleteUserInputPW();
                }

                // Cloud wins when valid; 365 is used only when cloud is invalid and 365 is valid.
                // Example: cloud invalid and 365 invalid falls to the last branch and still enters
                // cloud with the invalid license.
                if (license.IsValid)
                {
                    _license = license;
                    Func_EnterCloud();
                }
                else if (!license.IsValid && license365.IsValid)
                {
                    _license = license365;
                    Func_Enter365();
                }
                else
                {
                    _license = license;
                    Func_EnterCloud();
                }
            }
            catch (Exception e)
            {
                // The response code is checked before the connection result, so a 400 or 401
                // always shows the mismatch text. Any other WebRequestException shows the
                // request-error text with its code filled in, and other exceptions are only
                // logged.
                if (e is WebRequestException webRequestException)
                {
                    if (webRequestException.ResponseCode == 400 || webRequestException.ResponseCode == 401)
                    {
                        var loginFailMsg = _localeLoginFailNotMatchEntry.GetLocalizedString();
                        _loginView.Func_ShowLoginFailedInfoText(loginFailMsg).Forget();
                    }
                    else if (webRequestException.Result == UnityWebRequest.Result.ConnectionError)
                    {
                        var loginFailMsg = _localeLoginErrorNetworkEntry.GetLocalizedString();
                        _loginView.Func_ShowLoginFailedInfoText(loginFailMsg).Forget();
                    }
                    else
                    {
                        var loginFailMsg = string.Format(_localeLoginErrorRequestEntry.GetLocalizedString(), webRequestException.ResponseCode);
                        _loginView.Func_ShowLoginFailedInfoText(loginFailMsg).Forget();
                    }
                }
                else
                {
                    Debug.LogException(e);
                }
            }

            // This runs after success and after every caught exception, so the UI becomes
            // clickable again either way.
            _loginView.Func_SetBlocksRaycasts(true);
        }

        public void Func_OpenFindID()
        {
            Application.OpenURL(_findIDUrl);
        }

        public void Func_OpenFindPW()
        {
            Application.OpenURL(_findPWUrl);
        }

        public void Func_OpenSignUp()
        {
            Application.OpenURL(_signUpUrl);
        }

        private void Func_SaveUserInputID()
        {
            var id = _loginView.ID;
            string encryptedID = default;

            // The ID is encrypted only on a Windows player. On other platforms encryptedID keeps
            // its default null before it is stored.
            if (GP_Utility.Platform(true) == RuntimePlatform.WindowsPlayer)
            {
                encryptedID = WindowsDPAPI.Encrypt(id);
            }

            PlayerPrefs.SetString(ID_SAVE_KEY, encryptedID);
            PlayerPrefs.Save();
        }

        private void Func_SaveUserInputPW()
        {
            var pw = _loginView.PW;
            string encryptedPW = default;

            if (GP_Utility.Platform(true) == RuntimePlatform.WindowsPlayer)
            {
                encryptedPW = WindowsDPAPI.Encrypt(pw);
            }

            PlayerPrefs.SetString(PW_SAVE_KEY, encryptedPW);
            PlayerPrefs.Save();
        }

        private void Func_LoadUserInputID()
        {
            if (PlayerPrefs.HasKey(ID_SAVE_KEY))
            {
                var encrypted = PlayerPrefs.GetString(ID_SAVE_KEY);
                string id = null;
                // A decrypt failure is swallowed and leaves id null. On non-Windows platforms id
                // stays null as well, so the input field is left as it was.
                try
                {
                    if (GP_Utility.Platform(true) == RuntimePlatform.WindowsPlayer)
                    {
                        id = WindowsDPAPI.Decrypt(encrypted);
                    }
                }
                catch (Exception)
                {
                    id = null;
                    // ignored
                }

                if (id is not null)
                {
                    _loginView.ID = id;
                }
            }
        }

        private void Func_LoadUserInputPW()
        {
            if (PlayerPrefs.HasKey(PW_SAVE_KEY))
            {
                var encrypted = PlayerPrefs.GetString(PW_SAVE_KEY);
                string pw = null;
                try
                {
                    if (GP_Utility.Platform(true) == RuntimePlatform.WindowsPlayer)
                    {
                        pw = WindowsDPAPI.Decrypt(encrypted);
                    }
                }
                catch (Exception)
                {
                    pw = null;
                    // ignored
                }

                if (pw is not null)
                {
                    _loginView.PW = pw;
                }
            }
        }

        /// <summary>
        /// Called by the view when the ID toggle is turned off and by Func_Login when the toggle is
        /// off, so turning the toggle off forgets the ID at once.
        /// </summary>
        public void Func_DeleteUserInputID()
        {
            PlayerPrefs.DeleteKey(ID_SAVE_KEY);
            PlayerPrefs.Save();
        }

        public void Func_DeleteUserInputPW()
        {
            PlayerPrefs.DeleteKey(PW_SAVE_KEY);
            PlayerPrefs.Save();
        }
    }
}
