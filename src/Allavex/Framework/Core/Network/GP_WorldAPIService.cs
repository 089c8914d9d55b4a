/*
 * Implements GP_IApiService against one World API host. Each method builds an endpoint URL or
 * form, calls GP_NetworkClient, checks IsSuccess on the WorldApiResponse envelope and copies DTO
 * fields into the app's entity types. Login stores the returned auto-login token in
 * GP_TokenHandler, so later calls send it as the bearer header, and logout clears it. An
 * unsuccessful envelope yields an empty entity, empty arrays or null, while transport and HTTP
 * errors propagate as WebRequestException.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.Network.Data;
using System.Collections.Generic;

namespace Allavex.Framework.Core.Network
{
    // 실제 HTTP는 GP_NetworkClient(UnityWebRequest 기반) 경유
    public class GP_WorldAPIService : GP_IApiService
    {
        /// <summary>
        /// Every endpoint URL is this host followed by one of the paths below or a literal path.
        /// </summary>
        private const string BaseUrl = "https://auth.service.example";
        private const string SessionPath = "/vrware/v1.1/sessions";
        private const string LicensePath = "/vrware/v1.1/licenses";
        private const string MyPageLicensePath = "/vrware/v1.1/mypage/license";
        private const string MyPageCreditPath = "/vrware/v1.1/mypage/credits";

        // type: "use" → CreditType.User, "admin" → CreditType.Admin
        private static readonly Dictionary<string, CreditType> StringToCreditType = new Dictionary<string, CreditType>
        {
            { "use", CreditType.User },
            { "admin", CreditType.Admin },
        };

        /// <summary>
        /// Posts credentials as a URL-encoded form to the sessions path; autoLogin is sent as "Y"
        /// or "N".
        /// </summary>
        public async UniTask<MemberEntity> Func_LoginAsync(string id, string pw, bool autoLogin = false)
        {
            Dictionary<string, string> formData = new Dictionary<string, string>
            {
                { "member_id", id },
                { "member_password", pw },
                { "auto_login", autoLogin ? "Y" : "N" },
            };
            WorldApiResponse<WorldLoginDataDto> resp = await GP_NetworkClient.Func_PostFormAsync<WorldApiResponse<WorldLoginDataDto>>($"{BaseUrl}{SessionPath}", formData);
            if (resp != null && resp.IsSuccess)
            {
                // The auto-login token becomes the access token before the entity is built, so
                // later requests carry it as Bearer; the second argument is passed as null.
                GP_TokenHandler.Func_SetTokens(resp.data.autoLoginToken, null);
                WorldMemberDto member = resp.data.member;
                // MemberId takes the "_id" value, not member_id.
                return new MemberEntity
                {
                    MemberId = member.mongoId,
                    MemberIdx = member.memberIdx,
                    MemberEmail = member.memberEmail,
                    MemberName = member.memberName,
                    MemberNickname = member.memberNickname,
                };
            }
            // A non-success envelope gives a MemberEntity with default fields, not null.
            return new MemberEntity();
        }

        public async UniTask<bool> Func_LogoutAsync()
        {
            // DELETE with the current token in the query string; since skipTokenCheck is false,
            // the same token also goes in the Authorization header.
            WorldApiResponse<EmptyData> resp = await GP_NetworkClient.Func_RequestAsync<WorldApiResponse<EmptyData>>($"{BaseUrl}{SessionPath}?auto_login_token={GP_TokenHandler.AccessToken}", "DELETE");
            if (resp != null && resp.IsSuccess)
            {
                // Tokens are cleared only after the server confirms; on failure they stay in
                // place.
                GP_TokenHandler.Func_ClearTokens();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the WorldLoginDataDto typed as object, or null when unsuccessful, so callers
        /// must cast it; nothing is stored in GP_TokenHandler.
        /// </summary>
        public async UniTask<object> Func_GetSessionAsync(string token)
        {
            WorldApiResponse<WorldLoginDataDto> resp = await GP_NetworkClient.Func_RequestAsync<WorldApiResponse<WorldLoginDataDto>>($"{BaseUrl}{SessionPath}?auto_login_token={token}", "GET");
            if (resp != null && resp.IsSuccess)
            {
                return resp.data;
            }
            return null;
        }

        public async UniTask<LicenseEntity> Func_VerifyLicenseAsync(string memberIdx, string licenseType)
        {
            // GET on licenses/verify with member_idx and license_type inserted into the query
            // string as passed.
            WorldApiResponse<WorldLicenseVerifyDataDto> resp = await GP_NetworkClient.Func_RequestAsync<WorldApiResponse<WorldLicenseVerifyDataDto>>($"{BaseUrl}{LicensePath}/verify?member_idx={memberIdx}&license_type={licenseType}", "GET");
            if (resp != null && resp.IsSuccess)
            {
                // Only validity, requested type and the two scope flags are kept; the license list
                // and count are dropped.
                return new LicenseEntity()
                {
                    IsValid = resp.data.IsValid,
                    LicenseType = resp.data.Verification.RequestedType,
                    AllScope = resp.data.Verification.HasAllScope,
                    SingleScope = resp.data.Verification.HasSingleScope,
                };
            }
            // An unsuccessful envelope gives a default LicenseEntity.
            return new LicenseEntity();
        }

        /// <summary>
        /// Posts the token as a form field to a fixed path outside the versioned paths. Any stored
        /// access token is still attached as a bearer header.
        /// </summary>
        public async UniTask<MemberEntity> Func_VerifySsoTokenAsync(string token)
        {
            Dictionary<string, string> formData = new Dictionary<string, string>
            {
                { "token", token },
            };
            WorldApiResponse<WorldSsoDto> resp = await GP_NetworkClient.Func_PostFormAsync<WorldApiResponse<WorldSsoDto>>($"{BaseUrl}/api/verify_sso_token", formData);
            if (resp != null && resp.IsSuccess)
            {
                // MemberId here is the server's member_id, whereas login maps the "_id" value.
                return new MemberEntity
                {
                    MemberId = resp.data.memberId,
                    MemberIdx = resp.data.memberIdx,
                    MemberEmail = resp.data.memberEmail,
                    MemberName = resp.data.memberName,
                    MemberNickname = resp.data.memberNickname,
                };
            }
            return new MemberEntity();
        }

        /// <summary>
        /// Pages the credit ledger with limit and offset, 20 and 0 by default, passed straight into
        /// the query string.
        /// </summary>
        public async UniTask<(CreditPointEntity, CreditHistoryEntity[])> Func_MyPageCreditAsync(string id, int limit = 20, int offset = 0)
        {
            WorldApiResponse<WorldMyPageCreditDataDto> resp = await GP_NetworkClient.Func_RequestAsync<WorldApiResponse<WorldMyPageCreditDataDto>>($"{BaseUrl}{MyPageCreditPath}?member_id={id}&limit={limit}&offset={offset}", "GET");
            if (resp != null && resp.IsSuccess)
            {
                // The reply has no maximum, so MaxPoint is set to -1, and UseablePoint is the
                // current balance.
                CreditPointEntity point = new CreditPointEntity
                {
                    MaxPoint = -1,
                    UseablePoint = resp.data.CurrentBalance,
                };
                // One entity per returned row in server order; TotalCount is not used to size or
                // check it.
                CreditHistoryEntity[] credits = new CreditHistoryEntity[resp.data.CreditHistory.Length];
                for (int i = 0; i < credits.Length; i++)
                {
                    CreditType type = CreditType.Unknown;
                    // The type is lower-cased before lookup, so "USE" maps to User and "Admin" to
                    // Admin, while any other string such as "charge" stays Unknown.
                    if (StringToCreditType.ContainsKey(resp.data.CreditHistory[i].Type.ToLower()))
                    {
                        type = StringToCreditType[resp.data.CreditHistory[i].Type.ToLower()];
                    }

                    credits[i] = new CreditHistoryEntity
                    {
                        DateTime = resp.data.CreditHistory[i].DateTime,
                        Content = resp.data.CreditHistory[i].Content,
                        Amount = resp.data.CreditHistory[i].Amount,
                        Balance = resp.data.CreditHistory[i].Balance,
                        Type = type,
                    };
                }
                return (point, credits);
            }
            // Failure gives a default point entity and an empty array, never null.
            return (new CreditPointEntity(), new CreditHistoryEntity[0]);
        }

        public async UniTask<(CurrentLicenseEntity, LicenseHistory[])> Func_MyPageLicenseAsync(string id)
        {
            // GET on the MyPage license path with the member id as given.
            WorldApiResponse<WorldMyPageLicenseDataDto> resp = await GP_NetworkClient.Func_RequestAsync<WorldApiResponse<WorldMyPageLicenseDataDto>>($"{BaseUrl}{MyPageLicensePath}?member_id={id}", "GET");
            if (resp != null && resp.IsSuccess)
            {
                CurrentLicenseEntity myLicense = new CurrentLicenseEntity
                {
                    LicenseName = resp.data.CurrentLicense.LicenseName,
                    LicenseGrade = resp.data.CurrentLicense.LicenseGrade,
                    LicenseType = resp.data.CurrentLicense.LicenseType,
                    StartDate = resp.data.CurrentLicense.StartDate,
                    EndDate = resp.data.CurrentLicense.EndDate,
                    RemainingDays = resp.data.CurrentLicense.RemainingDays,
                    IsExpiringSoon = resp.data.CurrentLicense.IsExpiringSoon,
                };
                // The history array mirrors the reply's length and order; each row is copied field
                // by field.
                LicenseHistory[] licenses = new LicenseHistory[resp.data.LicenseHistory.Length];
                for (int i = 0; i < licenses.Length; i++)
                {
                    licenses[i] = new LicenseHistory
                    {
                        LicenseCode = resp.data.LicenseHistory[i].LicenseCode,
                        LicenseGrade = resp.data.LicenseHistory[i].LicenseGrade,
                        LicenseType = resp.data.LicenseHistory[i].LicenseType,
                        Status = resp.data.LicenseHistory[i].Status,
                        StartDate = resp.data.LicenseHistory[i].StartDate,
                        EndDate = resp.data.LicenseHistory[i].EndDate,
                        UsedCount = resp.data.LicenseHistory[i].UsedCount,
                        UsageLimit = resp.data.LicenseHistory[i].UsageLimit,
                    };
                }
                return (myLicense, licenses);
            }
            // Failure gives a default current-license entity and an empty history array.
            return (new CurrentLicenseEntity(), new LicenseHistory[0]);
        }
    }
}
