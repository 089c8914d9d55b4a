/*
 * JSON shapes for the license-verify, MyPage license and MyPage credit replies, each carried in
 * the data field of WorldApiResponse. GP_WorldAPIService reads them and copies selected fields
 * into entity types. Verify replies use snake_case keys, while MyPage replies use camelCase, so
 * each class follows its own endpoint's naming. Dates and most identifiers stay raw strings here
 * and are not parsed.
 */
using Newtonsoft.Json;

namespace Allavex.Framework.Core.Network.Data
{
    // --- License Verify ---
    public class WorldLicenseInfoDto
    {
        /// <summary>
        /// One license record from the verify reply; every value, including indexes and dates, is
        /// kept as the server's string.
        /// </summary>
        [JsonProperty("member_license_idx")]
        public string MemberLicenseIdx;
        [JsonProperty("member_idx")]
        public string MemberIdx;
        [JsonProperty("member_id")]
        public string MemberId;
        [JsonProperty("member_name")]
        public string MemberName;
        [JsonProperty("license_code_idx")]
        public string LicenseCodeIdx;
        [JsonProperty("license_code")]
        public string LicenseCode;
        [JsonProperty("license_source")]
        public string LicenseSource;
        [JsonProperty("license_pay_idx")]
        public string LicensePayIdx;
        [JsonProperty("issued_by")]
        public string IssuedBy;
        [JsonProperty("license_type")]
        public string LicenseType;
        [JsonProperty("license_scope")]
        public string LicenseScope;
        [JsonProperty("license_duration")]
        public string LicenseDuration;
        [JsonProperty("license_start_date")]
        public string LicenseStartDate;
        [JsonProperty("license_end_date")]
        public string LicenseEndDate;
        [JsonProperty("license_status")]
        public string LicenseStatus;
        [JsonProperty("license_reg_date")]
        public string LicenseRegDate;
        [JsonProperty("license_reg_ip")]
        public string LicenseRegIp;
        [JsonProperty("license_del_YN")]
        public string LicenseDelYN;
    }

    /// <summary>
    /// Summary block of a verify reply; GP_WorldAPIService copies RequestedType, HasAllScope and
    /// HasSingleScope from it into LicenseEntity.
    /// </summary>
    public class WorldLicenseVerifyInfoDto
    {
        [JsonProperty("has_all_scope")]
        public bool HasAllScope;
        [JsonProperty("has_single_scope")]
        public bool HasSingleScope;
        [JsonProperty("requested_type")]
        public string RequestedType;
        [JsonProperty("message")]
        public string Message;
    }

    /// <summary>
    /// Data payload of the verify call; only IsValid and Verification are read by
    /// GP_WorldAPIService.
    /// </summary>
    public class WorldLicenseVerifyDataDto
    {
        [JsonProperty("is_valid")]
        public bool IsValid;
        /// <summary>
        /// Taken as sent; nothing here checks it against the length of Licenses.
        /// </summary>
        [JsonProperty("license_count")]
        public int LicenseCount;
        /// <summary>
        /// No JsonProperty attribute, so Newtonsoft.Json matches the key by member name, ignoring
        /// case by default.
        /// </summary>
        public WorldLicenseVerifyInfoDto Verification;
        /// <summary>
        /// Also matched by name; GP_WorldAPIService never copies this array into an entity.
        /// </summary>
        public WorldLicenseInfoDto[] Licenses;
    }

    // --- MyPage License ---
    public class WorldMyPageCurrentLicenseInfoDto
    {
        /// <summary>
        /// Current license block of the MyPage reply; each field is copied one to one into
        /// CurrentLicenseEntity.
        /// </summary>
        [JsonProperty("licenseName")]
        public string LicenseName;
        [JsonProperty("licenseGrade")]
        public string LicenseGrade;
        [JsonProperty("licenseType")]
        public string LicenseType;
        [JsonProperty("startDate")]
        public string StartDate;
        [JsonProperty("endDate")]
        public string EndDate;
        /// <summary>
        /// The server supplies this count; nothing here recomputes it from StartDate or EndDate.
        /// </summary>
        [JsonProperty("remainingDays")]
        public int RemainingDays;
        [JsonProperty("isExpiringSoon")]
        public bool IsExpiringSoon;
    }

    /// <summary>
    /// One past or present license row, copied into a LicenseHistory entry in the same order as the
    /// array.
    /// </summary>
    public class WorldMyPageLicenseHistoryInfoDto
    {
        [JsonProperty("licenseCode")]
        public string LicenseCode;
        [JsonProperty("licenseGrade")]
        public string LicenseGrade;
        [JsonProperty("licenseType")]
        public string LicenseType;
        [JsonProperty("status")]
        public string Status;
        [JsonProperty("startDate")]
        public string StartDate;
        [JsonProperty("endDate")]
        public string EndDate;
        [JsonProperty("usedCount")]
        public int UsedCount;
        [JsonProperty("usageLimit")]
        public int UsageLimit;
    }

    /// <summary>
    /// Both members are dereferenced without null checks in GP_WorldAPIService, so a successful
    /// reply needs both keys present.
    /// </summary>
    public class WorldMyPageLicenseDataDto
    {
        [JsonProperty("currentLicense")]
        public WorldMyPageCurrentLicenseInfoDto CurrentLicense;
        [JsonProperty("licenseHistory")]
        public WorldMyPageLicenseHistoryInfoDto[] LicenseHistory;
    }

    // --- MyPage Credit ---
    public class WorldMyPageCreditInfoDto
    {
        /// <summary>
        /// One credit ledger row; Type is lower-cased and looked up to choose a CreditType.
        /// </summary>
        [JsonProperty("datetime")]
        public string DateTime;
        [JsonProperty("type")]
        public string Type;
        [JsonProperty("content")]
        public string Content;
        /// <summary>
        /// Amount and Balance are copied unchanged, so the server's sign convention carries
        /// through.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount;
        [JsonProperty("balance")]
        public int Balance;
    }

    /// <summary>
    /// Data payload of the credit call; CurrentBalance becomes the usable point value and
    /// TotalCount is not read.
    /// </summary>
    public class WorldMyPageCreditDataDto
    {
        [JsonProperty("currentBalance")]
        public int CurrentBalance;
        [JsonProperty("creditHistory")]
        public WorldMyPageCreditInfoDto[] CreditHistory;
        [JsonProperty("totalCount")]
        public int TotalCount;
    }
}
