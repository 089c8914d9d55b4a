using System;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Xunit;
using static VRWARE.Cloud.Launcher.Tests.TestSupport;

namespace VRWARE.Cloud.Launcher.Tests
{
    // The project's GP_WorldAPIService and GP_NetworkClient against the stand-in auth API: the calls no scene makes.
    public class ApiServiceTests : IDisposable
    {
        private const string User = "test.user@company.example", Password = "PASSWORD_PLACEHOLDER";
        private readonly GP_WorldAPIService _api = new GP_WorldAPIService();

        public ApiServiceTests() => Harness.Server.Use();

        /// <summary>
        /// Clears the stored tokens after each test, so the next test's login does not start from
        /// this test's token.
        /// </summary>
        public void Dispose() => GP_TokenHandler.Func_ClearTokens();

        [Fact]
        public void TheSessionAndSsoVerifyReadTheTokensMemberAndLogoutClosesTheSession()
        {
            Run(_api.Func_LoginAsync("test1@company.example", Password));
            MemberEntity member = Run(_api.Func_VerifySsoTokenAsync(GP_TokenHandler.AccessToken));
            Assert.Equal(("1002", "test1@company.example", "Tester365"), (member.MemberIdx, member.MemberEmail, member.MemberNickname));

            Run(_api.Func_LoginAsync(User, Password));
            string token = GP_TokenHandler.AccessToken;
            Assert.Equal(User, ((WorldLoginDataDto)Run(_api.Func_GetSessionAsync(token))).member.memberEmail);
            Assert.True(Run(_api.Func_LogoutAsync()));
            Assert.Equal("", GP_TokenHandler.AccessToken);
            Run(_api.Func_LoginAsync(User, Password));
            // The token saved before logout names a session that is gone, even though a new login
            // now exists; the failure arrives as a WebRequestException with code 404.
            Assert.Equal(404, Assert.Throws<WebRequestException>(() => Run(_api.Func_GetSessionAsync(token))).ResponseCode);
        }
    }
}
