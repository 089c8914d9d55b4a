/*
 * Drives the login scene through the Harness by typing into inputs and clicking or toggling named
 * objects, then asserts on the shown scene text and on the components it finds. StartLogin resets
 * shared state before starting the program: leftover controllers, the queued licence type and,
 * unless asked to keep them, the saved credentials in PlayerPrefs. Because of this reset, the
 * tests do not depend on the order they run in. InLauncher waits until the launcher scene is
 * active and its top, side and app views are all shown. The tests cover logins that succeed or
 * fail, saving credentials, password masking, the link buttons and the quick logins.
 */
using System;
using System.IO;
using Allavex.Framework.Cryptography;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VRWARE.Cloud.Example;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    // The login scene, the licence verification on entering the launcher scene and the views it shows (issue 6).
    public class LoginTests : IDisposable
    {
        private const string Id = "test.user@company.example", Pw = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Kept with its quotes because Show prints a text's value in quotes. This way it matches
        /// only the whole message.
        /// </summary>
        private const string NotMatch = "\"The ID or password does not match.\"";

        // The login scene as the start-up reaches it (Initialize loads it additively); `keepSaved` keeps the saved ID/PW.
        private GP_LoginView StartLogin(bool keepSaved = false)
        {
            // Runs the clean-up first as well. This matters when a test calls StartLogin a second
            // time after logging in within the same test.
            Dispose();
            // Cleared so the launcher scene verifies its own default type and not one queued by an
            // earlier test.
            GP_LicenseController.NextVerifyLicenseType = null;
            if (!keepSaved) { PlayerPrefs.DeleteKey("user_save_id"); PlayerPrefs.DeleteKey("user_save_pw"); }
            Harness.Start();
            Assert.True(Harness.Shows("LoginButton [click]"));
            return Harness.Find<GP_LoginView>();
        }

        // The user information controller lives on (DontDestroyOnLoad): none is left for the next test.
        public void Dispose()
        {
            // FindObjectsOfTypeAll also returns inactive objects. DestroyImmediate removes them at
            // once rather than at the end of the frame, so the next Start finds none.
            foreach (var old in Resources.FindObjectsOfTypeAll<GP_UserInformationController>()) UnityEngine.Object.DestroyImmediate(old.gameObject);
        }

        private static void Login(string id, string pw)
        {
            // The click is sent last so that both inputs already hold their values when the login
            // runs.
            Harness.Command($"type IDInput {id}");
            Harness.Command($"type PasswordInput {pw}");
            Harness.Command("click LoginButton");
        }

        // The launcher scene with the views the licence validators show.
        private static bool InLauncher() => Harness.RunUntil(() => SceneManager.GetActiveScene().name == "launcher"
            && Harness.Show() is var s && s.Contains("TopView/Root") && s.Contains("SideView/Root") && s.Contains("AppView/Root"));

        [Fact]
        public void LoginEntersCloudWithTheRefusedLicenceAndShowsTheViews()
        {
            StartLogin();
            Login(Id, Pw);
            Assert.True(InLauncher());
            // A correct ID and password lead to a cloud licence that is not valid, yet the
            // launcher is still entered and its views are shown.
            var licence = SharedAssets.LicenseVerify.LastLicenseEntity;
            Assert.Equal("cloud", licence.LicenseType);
            Assert.False(licence.IsValid);
            Assert.Equal("Test User", Harness.Find<GP_UserInformationController>().GetUserNickname());
        }

        [Fact]
        public void WrongPasswordShowsTheNotMatchTextThatFadesAndLoginWorksAgain()
        {
            StartLogin();
            Login(Id, "wrong");
            Assert.True(Harness.Shows(NotMatch));
            // The message must disappear within 6000 ms of run time. The second login then shows
            // that the view accepts input again afterwards.
            Assert.True(Harness.RunUntil(() => !Harness.Show().Contains(NotMatch), 6000));
            Login(Id, Pw);
            Assert.True(InLauncher());
        }

        [Fact]
        public void UnreachableServerShowsTheNetworkText()
        {
            StartLogin();
            // UrlMap rewrites the auth service address to a local port with nothing listening, so
            // the request fails to connect instead of getting a status.
            UnityWebRequest.UrlMap = "https://auth.service.example=http://127.0.0.1:1";
            Login(Id, Pw);
            Assert.True(Harness.Shows("\"Could not connect to the server. Please check the network.\""));
        }

        [Fact]
        public void AnotherStatusShowsTheRequestErrorWithItsCode()
        {
            StartLogin();
            // Mapping to a path the Harness server does not serve returns a 404 status, which the
            // message shows with its code.
            UnityWebRequest.UrlMap = $"https://auth.service.example={Harness.Server.Url}/nowhere";
            Login(Id, Pw);
            Assert.True(Harness.Shows("\"The login request failed. (error 404)\""));
        }

        [Fact]
        public void SavedIdAndPasswordComeBackEncryptedAndUntickingDeletesThem()
        {
            StartLogin();
            // Ticking the password toggle also ticks ID saving, as the IsSaveID assertion shows.
            Harness.Command("toggle SavePasswordToggle on");
            Assert.True(Harness.Find<GP_LoginView>().IsSaveID);
            Login(Id, Pw);
            Assert.True(InLauncher());
            // The stored ID differs from the plain text but decrypts back with WindowsDPAPI, so it
            // is saved encrypted.
            var saved = PlayerPrefs.GetString("user_save_id");
            Assert.NotEqual(Id, saved);
            Assert.Equal(Id, WindowsDPAPI.Decrypt(saved));

            // keepSaved leaves PlayerPrefs alone, so the new login view loads the saved pair and
            // both flags.
            var view = StartLogin(keepSaved: true);
            Assert.Equal((Id, Pw, true, true), (view.ID, view.PW, view.IsSaveID, view.IsSavePW));
            // Unticking ID saving clears the password flag too and deletes the saved ID key.
            Harness.Command("toggle SaveIDToggle off");
            Assert.False(view.IsSavePW);
            Assert.False(PlayerPrefs.HasKey("user_save_id"));
        }

        [Fact]
        public void ShowPasswordTogglesTheInputType()
        {
            StartLogin();
            Harness.Command("type PasswordInput secret");
            // The six typed characters are shown as six mask characters while the password is
            // hidden.
            Assert.Contains("PasswordInput/Text \"●●●●●●\"", Harness.Show());
            Harness.Command("toggle ShowPasswordToggle on");
            Assert.Contains("PasswordInput/Text \"secret\"", Harness.Show());
            Harness.Command("toggle ShowPasswordToggle off");
            Assert.Contains("PasswordInput/Text \"●●●●●●\"", Harness.Show());
        }

        [Fact]
        public void FindIdFindPasswordAndSignUpOpenTheirUrls()
        {
            StartLogin();
            // Console output is redirected to capture the OpenURL line each click prints. The
            // finally block restores the previous writer even if a command throws.
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { foreach (var button in new[] { "FindIDButton", "FindPasswordButton", "SignUpButton" }) Harness.Command("click " + button); }
            finally { Console.SetOut(previous); }
            // The lines appear in the order of the clicks, each ending with a newline.
            Assert.Equal("[OpenURL] https://www.vrware.us/member/find_id\n[OpenURL] https://www.vrware.us/member/find_pw\n" +
                "[OpenURL] https://www.vrware.us/member/join\n", output.ToString());
        }

        [Theory]
        [InlineData("AllGroupLoginButton", "cloud")]
        [InlineData("Only365LoginButton", "vrware365")]
        public void QuickTestLoginsEnterTheirServiceWithoutAllScope(string button, string type)
        {
            StartLogin();
            Harness.Command("click " + button);
            Assert.True(InLauncher());
            Assert.Equal(type, SharedAssets.LicenseVerify.LastLicenseEntity.LicenseType);
            Assert.True(Harness.Shows($"/{type}MyPage/MyPageCreditView/Root/NicknameCredit"));   // the page of the entered type only
            // Only the other type's my-page path is checked as absent.
            Assert.DoesNotContain(type == "cloud" ? "/vrware365MyPage/" : "/cloudMyPage/", Harness.Show());
        }

        [Fact]
        public void NextVerifyLicenseTypeIsVerifiedOnceOnTheNextLauncherScene()
        {
            StartLogin();
            Login(Id, Pw);
            Assert.True(InLauncher());
            var side = Harness.Find<GP_SideController>();
            side.Func_LoadVrware365();
            // Unity's equality makes a destroyed component compare equal to null. This therefore
            // waits until the old launcher scene is gone and a new one has verified vrware365.
            Assert.True(Harness.RunUntil(() => side == null && InLauncher() && SharedAssets.LicenseVerify.LastLicenseEntity?.LicenseType == "vrware365"));
            // The queued type is cleared once used, so only the next launcher scene verifies it.
            Assert.Null(GP_LicenseController.NextVerifyLicenseType);
        }
    }
}
