// The Addressables scene "login" (issue 6): the login controller and view with the save and show-password toggles,
// the find-ID / find-PW / sign-up links, the quick test logins and the group-select UI, and the user information
// controller that hands the member and licence to the launcher scene.
using Allavex.VRWARE.Cloud;
using Allavex.VRWARE.Cloud.Launcher;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        // The AssetGUID of the GP_UserInformationBroadcaster asset.
        private const string UserInformationGuid = "8d3f6a0b2c4e4f1a9b7c5d3e1f0a2b4c";

        /// <summary>
        /// Builds the login scene. A user-information controller is reached through an asset
        /// reference rather than a direct asset. The login view and controller reference each
        /// other. A hidden group-select panel has one button per service group.
        /// </summary>
        private static void BuildLogin()
        {
            // The reference's GUID is registered against SharedAssets.UserInformation, and the
            // controller receives only the reference. It holds the GUID, not the asset.
            var userInformationRef = new AssetReferenceT<GP_UserInformationBroadcaster>(UserInformationGuid);
            Addressables.RegisterAsset(userInformationRef.AssetGUID, SharedAssets.UserInformation);
            var userInformation = Go("UserInformationController").AddComponent<GP_UserInformationController>()
                .Set("_userInformationBroadcasterRef", userInformationRef);

            var canvas = Go("Canvas");
            // Created before the view so the two can be cross-wired below: the view gets the
            // controller, then the controller gets the view.
            var controller = Go("LoginController").AddComponent<GP_LoginController>();
            var (view, root) = View<GP_LoginView>(canvas, "LoginView");
            var login = Go("LoginUI", root).AddComponent<CanvasGroup>();
            var password = LoginInput(login.gameObject, "PasswordInput");
            // The password field masks its input; the show-password toggle is wired to the view
            // below.
            password.inputType = TMP_InputField.InputType.Password;
            var groupSelect = Go("GroupSelectUI", root, false).AddComponent<CanvasGroup>();
            Text(groupSelect.gameObject, "Title", "Select a service");
            view.Set("_loginController", controller)
                .Set("_loginUI", login)
                .Set("_idInputField", LoginInput(login.gameObject, "IDInput"))
                .Set("_passwordInputField", password)
                .Set("_passwordShowToggle", LoginToggle(login.gameObject, "ShowPasswordToggle", "Show password"))
                .Set("_loginFailedInfoText", Text(login.gameObject, "LoginFailedInfoText"))
                .Set("_saveIDToggle", LoginToggle(login.gameObject, "SaveIDToggle", "Save ID"))
                .Set("_savePasswordToggle", LoginToggle(login.gameObject, "SavePasswordToggle", "Save password"))
                .Set("_loginButton", Button(login.gameObject, "LoginButton", "Log in"))
                .Set("_findIDButton", Button(login.gameObject, "FindIDButton", "Find ID"))
                .Set("_findPasswordButton", Button(login.gameObject, "FindPasswordButton", "Find password"))
                .Set("_signUpButton", Button(login.gameObject, "SignUpButton", "Sign up"))
                .Set("_allGroupLoginButton", Button(login.gameObject, "AllGroupLoginButton", "Test login (all)"))
                .Set("_only365LoginButton", Button(login.gameObject, "Only365LoginButton", "Test login (365)"))
                .Set("_groupSelectUI", groupSelect)
                .Set("_vrwareCloudButton", Button(groupSelect.gameObject, "VrwareCloudButton", "VRWARE Cloud"))
                .Set("_vrware365Button", Button(groupSelect.gameObject, "Vrware365Button", "VRWARE 365"));
            // These group strings are the same ones the licence validators use as their licence
            // types. The last three fields are the pages the find-ID, find-password and sign-up
            // buttons open.
            controller.Set("_loginView", view)
                .Set("_userInformationController", userInformation)
                .Set("_cloudGroup", "cloud")
                .Set("_365Group", "vrware365")
                .Set("_localeLoginFailNotMatchEntry", Loc("login_fail_not_match"))
                .Set("_localeLoginErrorNetworkEntry", Loc("login_error_network"))
                .Set("_localeLoginErrorRequestEntry", Loc("login_error_request"))
                .Set("_findIDUrl", "https://www.vrware.us/member/find_id")
                .Set("_findPWUrl", "https://www.vrware.us/member/find_pw")
                .Set("_signUpUrl", "https://www.vrware.us/member/join");
        }

        /// <summary>
        /// Adds a child text object and sets it as the field's textComponent, so the field has
        /// somewhere to draw what is typed.
        /// </summary>
        private static TMP_InputField LoginInput(GameObject parent, string name)
        {
            var input = Add<TMP_InputField>(parent, name);
            input.textComponent = Text(input.gameObject, "Text");
            return input;
        }

        /// <summary>
        /// A toggle with a labelled child text and no group, so each login option switches on its
        /// own.
        /// </summary>
        private static Toggle LoginToggle(GameObject parent, string name, string label)
        {
            var toggle = Add<Toggle>(parent, name);
            Text(toggle.gameObject, "Label", label);
            return toggle;
        }
    }
}
