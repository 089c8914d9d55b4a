/*
 * JSON shape of the SSO token verification reply, read by Func_VerifySsoTokenAsync.
 */
using Newtonsoft.Json;

namespace Allavex.Framework.Core.Network.Data
{
    public class VrwareMemberDto
    {
    }

    // sso_token_verify 응답
    public class WorldSsoDto
    {
        /// <summary>
        /// Only memberIdx, memberId, memberEmail, memberName and memberNickname are copied into
        /// MemberEntity; the other fields are deserialized but not read.
        /// </summary>
        [JsonProperty("member_idx")]
        public string memberIdx;
        /// <summary>
        /// The key must match the server exactly as written here, or the field stays null.
        /// </summary>
        [JsonProperty("vrware_member_dix")]
        public string vrwareMemberIdx;
        [JsonProperty("member_id")]
        public string memberId;
        [JsonProperty("member_name")]
        public string memberName;
        [JsonProperty("member_email")]
        public string memberEmail;
        [JsonProperty("member_nickname")]
        public string memberNickname;
        [JsonProperty("member_role")]
        public string memberRole;
        [JsonProperty("company_idx")]
        public string company_idx;
        [JsonProperty("iat")]
        public int iat;
        [JsonProperty("exp")]
        public int exp;
        [JsonProperty("verified_service")]
        public string verifiedService;
    }
}
