/*
 * Plain data classes with public get/set properties for credit points and credit history, licenses
 * and license history, and member details, with no logic of their own.
 */
using System;

namespace Allavex.Framework.Core.Network.Data
{
    public class CreditPointEntity
    {
        public int  MaxPoint { get; set; }
        public int UseablePoint { get; set; }
    }

    public class CreditHistoryEntity
    {
        /// <summary>
        /// Kept as a string; inside this class the name DateTime refers to this property, not
        /// System.DateTime.
        /// </summary>
        public string DateTime { get; set; }
        public CreditType Type  { get; set; }
        public string Content { get; set; }
        public int Amount { get; set; }
        public int Balance { get; set; }        
    }

    public class LicenseEntity
    {
        public bool IsValid { get; set; }
        /// <summary>
        /// Nullable, so a missing scope value stays null instead of becoming false.
        /// </summary>
        public bool? AllScope { get; set; }
        public bool? SingleScope { get; set; }
        public string LicenseType { get; set; }
    }

    public class CurrentLicenseEntity
    {
        public string LicenseName { get; set; }
        public string LicenseGrade { get; set; }
        public string LicenseType { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// RemainingDays and IsExpiringSoon are stored as given, not computed from StartDate or
        /// EndDate here.
        /// </summary>
        public int RemainingDays { get; set; }
        public bool IsExpiringSoon { get; set; }
    }

    public class LicenseHistory
    {
        public string LicenseCode { get; set; }
        public string LicenseGrade { get; set; }
        public string LicenseType { get; set; }
        public string Status { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// No check here keeps UsedCount within UsageLimit.
        /// </summary>
        public int UsedCount { get; set; }
        public int UsageLimit { get; set; }
    }

    public class MemberEntity
    {
        public string MemberId { get; set; }
        public string MemberIdx { get; set; }
        public string MemberName { get; set; }
        public string MemberEmail { get; set; }
        public string MemberNickname { get; set; }
    }
}
