/*
 * Renders the current license summary and a fixed table of past licenses, and toggles error
 * objects when loading fails. Func_UpdateMyPageLicense hides the error objects and writes the
 * license summary fields. It then blanks every history cell and refills rows from the supplied
 * histories. Localized patterns are read on each update, so GP_MyPageLicenseController's call
 * after a locale change re-renders the text. Dates go through DateTime.Parse, so an unparsable
 * date throws out of the update and reaches the controller's catch.
 */
using System;
using System.Linq;
using System.Text;
using Allavex.Framework.Core.UI;
using Allavex.Framework.Core.Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_MyPageLicenseView : GP_View
    {
        [Header("- Current License Info")]
        [SerializeField]
        private TMP_Text _licenseTypeText;

        [SerializeField]
        private TMP_Text _licenseGradeText;

        [Space(5)]
        [SerializeField]
        private TMP_Text _licensePeriodText;

        [SerializeField]
        private TMP_Text _licenseStartDate;

        [SerializeField]
        private TMP_Text _licenseEndDate;

        [Space(5)]
        [SerializeField]
        private TMP_Text _licenseRemainingDayText;

        [Space(5)]
        [SerializeField]
        private TMP_Text _licenseExpiringSoonText;  // 만료예정 텍스트
        
        [Space(5)]
        [SerializeField]
        private Button _licenseExpandButton;  // 라이선스 기간연장
        
        /// <summary>
        /// Lookup from a lowercase license type to its display text; the first matching entry wins.
        /// </summary>
        [Space(10)]
        [Header("- Current License Info Setting")]
        [SerializeField]
        private LicenseTypeConvert[] _licenseTypeConverts;

        [SerializeField]
        private LocalizedString _licenseGradeLocale;

        [SerializeField]
        private LocalizedString _licenseStartDateLocale;

        [SerializeField]
        private LocalizedString _licenseEndDateLocale;

        [SerializeField]
        private LocalizedString _licenseExpiringSoonLocale;  // 만료예정 문구

        /// <summary>
        /// _licensePeriodLocale is the label placed before the duration; the year, month and day
        /// patterns each take their count as {0}.
        /// </summary>
        [Space(5)]
        [SerializeField]
        private LocalizedString _licensePeriodLocale;

        [SerializeField]
        private LocalizedString _licensePeriodYearLocale;

        [SerializeField]
        private LocalizedString _licensePeriodMonthLocale;

        [SerializeField]
        private LocalizedString _licensePeriodDayLocale;
        
        [Space(10)]
        [Header("- License History")]
        [SerializeField]
        private TMP_Text[] _codeSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _gradeSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _startDateSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _endDateSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _usageSectionTexts;
        
        /// <summary>
        /// DateTime format strings for the parsed history dates; the current license dates are
        /// shown as received, without this formatting.
        /// </summary>
        [Space(10)]
        [Header("- License History Setting")]
        [SerializeField]
        private string _startDateFormat;
        
        [SerializeField]
        private string _endDateFormat;
        
        [Space(10)]
        [Header("- Error UI")]
        [SerializeField]
        private GameObject[] _errorLicenseObject;

        public override void Func_InitializeView()
        {
        }

        public void Func_UpdateMyPageLicense(CurrentLicenseEntity currentLicense, LicenseHistory[] licenseHistories)
        {
            for (int i = 0; i < _errorLicenseObject.Length; i++)
            {
                if (_errorLicenseObject[i] != null)
                {
                    _errorLicenseObject[i].SetActive(false);
                }
            }
            
            // The server type is lowercased but Target is not, so only lowercase Targets can
            // match; an unmatched type is shown unchanged.
            var licenseTypeConvert = _licenseTypeConverts.FirstOrDefault(convert => convert.Target == currentLicense.LicenseType.ToLower());
            if(licenseTypeConvert != null)
            {
                _licenseTypeText.text = licenseTypeConvert.Converted;
            }
            else
            {
                _licenseTypeText.text = currentLicense.LicenseType;
            }

            _licenseGradeText.text = string.Format(_licenseGradeLocale.GetLocalizedString(), currentLicense.LicenseGrade);

            // The whole days between the two dates, sign dropped, split into 365-day years and
            // 30-day months. For 400 days, that gives 1 year with 35 left, then 1 month and 5
            // days.
            var timeSpan = DateTime.Parse(currentLicense.EndDate) - DateTime.Parse(currentLicense.StartDate);
            int totalDays = Math.Abs(timeSpan.Days);
            int year = totalDays / 365;
            int leftoverDays = totalDays % 365;
            int month = leftoverDays / 30;
            int day = leftoverDays % 30;

            var timePeriodText = new StringBuilder();
            // A zero part appends null, which StringBuilder skips. So 365 days yields only the
            // year part, and a span under one day leaves only the label. Each present part carries
            // a trailing space.
            timePeriodText.Append(year > 0 ? $"{string.Format(_licensePeriodYearLocale.GetLocalizedString(), year)} " : null);
            timePeriodText.Append(month > 0 ? $"{string.Format(_licensePeriodMonthLocale.GetLocalizedString(), month)} " : null);
            timePeriodText.Append(day > 0 ? $"{string.Format(_licensePeriodDayLocale.GetLocalizedString(), day)} " : null);
            _licensePeriodText.text = $"{_licensePeriodLocale.GetLocalizedString()} {timePeriodText}";
            
            // A RemainingDays of 12 shows as D-12. The expiry text reuses the same value as {0}
            // and is blanked when IsExpiringSoon is false.
            _licenseRemainingDayText.text = $"D-{currentLicense.RemainingDays}";
            if (currentLicense.IsExpiringSoon)
            {
                _licenseExpiringSoonText.text = string.Format(_licenseExpiringSoonLocale.GetLocalizedString(), currentLicense.RemainingDays);
            }
            else
            {
                _licenseExpiringSoonText.text = null;
            }

            _licenseStartDate.text = currentLicense.StartDate;
            _licenseEndDate.text = currentLicense.EndDate;

            // Blanking first keeps rows from a longer earlier list from remaining after a shorter
            // one is written.
            Func_ClearAllSection();
            
            for (int i = 0; i < licenseHistories.Length; i++)
            {
                // As in the credit view, row i is written only when all five column arrays reach
                // index i, and any extra histories are dropped.
                if (_codeSectionTexts.Length > i && _gradeSectionTexts.Length > i && _startDateSectionTexts.Length > i && _endDateSectionTexts.Length > i && _usageSectionTexts.Length > i)
                {
                    _codeSectionTexts[i].text = licenseHistories[i].LicenseCode;
                    _gradeSectionTexts[i].text = licenseHistories[i].LicenseGrade;
                    _startDateSectionTexts[i].text = DateTime.Parse(licenseHistories[i].StartDate).ToString(_startDateFormat);
                    _endDateSectionTexts[i].text = DateTime.Parse(licenseHistories[i].EndDate).ToString(_endDateFormat);
                    _usageSectionTexts[i].text = licenseHistories[i].UsageLimit.ToString();
                }
            }
        }

        /// <summary>
        /// Only shows the error objects; the texts from the last successful update stay.
        /// </summary>
        public void Func_SetFailedGetLicense()
        {
            for (int i = 0; i < _errorLicenseObject.Length; i++)
            {
                if (_errorLicenseObject[i] != null)
                {
                    _errorLicenseObject[i].SetActive(true);
                }
            }
        }

        private void Func_ClearAllSection()
        {
            for (int i = 0; i < _codeSectionTexts.Length; i++)
            {
                if (_codeSectionTexts[i] != null) _codeSectionTexts[i].text = null;
            }
            for (int i = 0; i < _gradeSectionTexts.Length; i++)
            {
                if (_gradeSectionTexts[i] != null) _gradeSectionTexts[i].text = null;
            }
            for (int i = 0; i < _startDateSectionTexts.Length; i++)
            {
                if (_startDateSectionTexts[i] != null) _startDateSectionTexts[i].text = null;
            }
            for (int i = 0; i < _endDateSectionTexts.Length; i++)
            {
                if (_endDateSectionTexts[i] != null) _endDateSectionTexts[i].text = null;
            }
            for (int i = 0; i < _usageSectionTexts.Length; i++)
            {
                if (_usageSectionTexts[i] != null) _usageSectionTexts[i].text = null;
            }
        }
        
        /// <summary>
        /// Inspector entry that pairs a Target license type, compared against the lowercased server
        /// type, with the Converted text shown in its place.
        /// </summary>
        [Serializable]
        public class LicenseTypeConvert
        {
            public string Target;

            public string Converted;
        }
    }
}
