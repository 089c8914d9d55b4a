using System;
using Allavex.Framework.Core.Network;
using Allavex.Framework.Core.Network.Data;
using Cysharp.Threading.Tasks;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    // The project's GP_WorldAPIService and GP_NetworkClient against the stand-in auth API.
    public class ApiServiceTests : IDisposable
    {
        private const string User = "test.user@company.example", Password = "PASSWORD_PLACEHOLDER";
        private readonly GP_WorldAPIService _api = new GP_WorldAPIService();

        public ApiServiceTests() => Harness.Server.Use();

        public void Dispose() => GP_TokenHandler.Func_ClearTokens();

        private static T Run<T>(UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            Assert.True(Harness.RunUntil(() => awaiter.IsCompleted));
            return awaiter.GetResult();
        }

        private static long Refused<T>(Func<UniTask<T>> call) => Assert.Throws<WebRequestException>(() => Run(call())).ResponseCode;

        [Fact]
        public void LoginOpensASessionThatTheTokenReadsAndLogoutCloses()
        {
            MemberEntity member = Run(_api.Func_LoginAsync(User, Password));
            Assert.Equal(("1001", User, "Tester"), (member.MemberIdx, member.MemberEmail, member.MemberNickname));
            string token = GP_TokenHandler.AccessToken;
            Assert.Equal(User, ((WorldLoginDataDto)Run(_api.Func_GetSessionAsync(token))).member.memberEmail);
            Assert.True(Run(_api.Func_LogoutAsync()));
            Assert.Equal("", GP_TokenHandler.AccessToken);
            Run(_api.Func_LoginAsync(User, Password));
            Assert.Equal(404, Refused(() => _api.Func_GetSessionAsync(token)));
        }

        [Fact]
        public void WrongPasswordIsRefusedWith401() =>
            Assert.Equal(401, Refused(() => _api.Func_LoginAsync(User, "wrong")));

        [Fact]
        public void SsoVerifyReadsTheMemberOfTheToken()
        {
            Run(_api.Func_LoginAsync("test1@company.example", Password));
            MemberEntity member = Run(_api.Func_VerifySsoTokenAsync(GP_TokenHandler.AccessToken));
            Assert.Equal(("1002", "test1@company.example", "Tester365"), (member.MemberIdx, member.MemberEmail, member.MemberNickname));
        }

        [Fact]
        public void LicenceVerifyRefusesAndEchoesTheType()
        {
            Run(_api.Func_LoginAsync(User, Password));
            LicenseEntity licence = Run(_api.Func_VerifyLicenseAsync("1001", "cloud"));
            Assert.Equal((false, "cloud", (bool?)false, (bool?)false), (licence.IsValid, licence.LicenseType, licence.AllScope, licence.SingleScope));
        }

        [Fact]
        public void MyPageReadsTheLicenceAndTheCreditPageOfLimitAndOffset()
        {
            Run(_api.Func_LoginAsync(User, Password));
            var (current, history) = Run(_api.Func_MyPageLicenseAsync(User));
            Assert.Equal(("VRWARE Cloud Enterprise", 2), (current.LicenseName, history.Length));
            var (point, credits) = Run(_api.Func_MyPageCreditAsync(User, 2, 3));
            Assert.Equal(1250, point.UseablePoint);
            Assert.Equal(new[] { (CreditType.Admin, 500), (CreditType.User, -50) },
                Array.ConvertAll(credits, c => (c.Type, c.Amount)));
        }
    }
}
