/*
 * Declares UniTask-based asynchronous calls for login, logout, sessions, SSO tokens and licenses,
 * and for the my-page credit and license queries. Implementers return entity types from the Data
 * namespace.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.Network.Data;

namespace Allavex.Framework.Core.Network
{
    public interface GP_IApiService
    {
        UniTask<MemberEntity> Func_LoginAsync(string id, string pw, bool autoLogin = false);

        UniTask<bool> Func_LogoutAsync();
        
        UniTask<object> Func_GetSessionAsync(string token);
        
        UniTask<MemberEntity> Func_VerifySsoTokenAsync(string token);
        
        UniTask<LicenseEntity> Func_VerifyLicenseAsync(string memberIdx, string licenseType);
        
        /// <summary>
        /// Returns the credit point and the history array together as one tuple, so callers
        /// deconstruct both from a single await.
        /// </summary>
        UniTask<(CreditPointEntity, CreditHistoryEntity[])> Func_MyPageCreditAsync(
            string id, int limit = 20, int offset = 0);
        
        UniTask<(CurrentLicenseEntity, LicenseHistory[])> Func_MyPageLicenseAsync(string id);
    }
}
