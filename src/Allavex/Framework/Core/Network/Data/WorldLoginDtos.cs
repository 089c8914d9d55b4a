/*
 * JSON shape of a login or session reply: the member record plus the auto-login token that
 * GP_WorldAPIService stores as the access token.
 */
using Newtonsoft.Json;

namespace Allavex.Framework.Core.Network.Data
{
    // --- Login / Member ---
    public class WorldMemberDto
    {
        [JsonProperty("member_idx")]
        public string memberIdx;
        /// <summary>
        /// Func_LoginAsync maps this "_id" value, not member_id, into MemberEntity.MemberId.
        /// </summary>
        [JsonProperty("_id")]
        public string mongoId;
        [JsonProperty("member_id")]
        public string memberId;
        [JsonProperty("member_name")]
        public string memberName;
        [JsonProperty("member_email")]
        public string memberEmail;
        /// <summary>
        /// The key is spelled member_nicname here, unlike member_nickname in WorldSsoDto, so the
        /// two DTOs are not interchangeable.
        /// </summary>
        [JsonProperty("member_nicname")]
        public string memberNickname;
        [JsonProperty("member_phone")]
        public string memberPhone;
        [JsonProperty("member_gubun")]
        public string memberType;
        [JsonProperty("member_reg_date")]
        public string regDate;
        [JsonProperty("member_login_date")]
        public string lastLoginDate;
        [JsonProperty("member_login_cnt")]
        public int loginCount;
    }

    public class WorldLoginDataDto
    {
        /// <summary>
        /// Bound by member name because it has no JsonProperty attribute.
        /// </summary>
        public WorldMemberDto member;
        [JsonProperty("auto_login_token")]
        public string autoLoginToken;
        [JsonProperty("session_created")]
        public string sessionCreated;
    }
}
