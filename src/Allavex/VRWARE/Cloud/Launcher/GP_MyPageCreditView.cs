/*
 * Shows a member's credit balance and credit history in fixed rows of text fields, and toggles a
 * set of error objects. Func_UpdateMyPageCredit hides the error objects, writes the nickname line
 * and the usable points, blanks every history cell, and then refills rows from the supplied
 * histories. Func_SetFailedGetCredit only turns the error objects on. The charge button, wired in
 * Func_InitializeView, opens nothing itself: it hands the configured URL to whoever subscribed to
 * OnCreditChargeEvent.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using Allavex.Framework.Core.Network.Data;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_MyPageCreditView : GP_View
    {
        [Header("- Current Credit Status")]
        [SerializeField]
        private TMP_Text _nicknameCurrentCreditText;

        [SerializeField]
        private TMP_Text _useablePointText;

        [SerializeField]
        private Button _creditChargeButton;

        /// <summary>
        /// Localized pattern whose {0} placeholder receives the nickname in
        /// Func_UpdateMyPageCredit.
        /// </summary>
        [Space(10)]
        [Header("- Current Credit Setting")]
        [SerializeField]
        private LocalizedString _nicknameCurrentCreditLocale;

        [SerializeField]
        private string _creditChargeUrl;
        
        /// <summary>
        /// These five column arrays are parallel: index i in each array forms history row i, and a
        /// row is filled only when every column array has an element at that index.
        /// </summary>
        [Space(10)]
        [Header("- Credit History")]
        [SerializeField]
        private TMP_Text[] _regDateSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _typeSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _descSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _amountSectionTexts;
        
        [SerializeField]
        private TMP_Text[] _balanceSectionTexts;
        
        [Space(10)]
        [Header("- Error UI")]
        [SerializeField]
        private GameObject[] _errorCreditObjects;

        /// <summary>
        /// Raised with _creditChargeUrl on each charge button click; if nothing has subscribed, the
        /// click has no effect.
        /// </summary>
        public System.Action<string> OnCreditChargeEvent;

        public override void Func_InitializeView()
        {
            _creditChargeButton.onClick.AddListener(() =>
            {
                OnCreditChargeEvent?.Invoke(_creditChargeUrl);
            });
        }

        public void Func_UpdateMyPageCredit(string nickname, CreditPointEntity creditPointEntity, CreditHistoryEntity[] creditHistories)
        {
            for (int i = 0; i < _errorCreditObjects.Length; i++)
            {
                if (_errorCreditObjects[i] != null)
                {
                    _errorCreditObjects[i].SetActive(false);
                }
            }
            
            // The pattern is read at call time, so calling again after a locale change renders the
            // line in the new language.
            _nicknameCurrentCreditText.text = string.Format(_nicknameCurrentCreditLocale.GetLocalizedString(), nickname);
            _useablePointText.text = creditPointEntity.UseablePoint.ToString();

            // Blanking first keeps rows from an earlier, longer history from staying visible after
            // a shorter one is written.
            Func_ClearAllSection();
            
            for (int i = 0; i < creditHistories.Length; i++)
            {
                // With 5 slots per column and 7 histories, rows 0 to 4 are filled and the last two
                // histories are dropped; if one column has only 3 slots, only 3 rows are filled.
                if(_regDateSectionTexts.Length > i && _typeSectionTexts.Length > i && _descSectionTexts.Length > i && _amountSectionTexts.Length > i && _balanceSectionTexts.Length > i)
                {
                    _regDateSectionTexts[i].text = creditHistories[i].DateTime;
                    _typeSectionTexts[i].text = creditHistories[i].Type.ToString();
                    _descSectionTexts[i].text = creditHistories[i].Content;
                    _amountSectionTexts[i].text = creditHistories[i].Amount.ToString();
                    _balanceSectionTexts[i].text = creditHistories[i].Balance.ToString();
                }
            }
        }

        /// <summary>
        /// The texts from the last successful update stay as they are; the next
        /// Func_UpdateMyPageCredit hides these objects again.
        /// </summary>
        public void Func_SetFailedGetCredit()
        {
            for (int i = 0; i < _errorCreditObjects.Length; i++)
            {
                if (_errorCreditObjects[i] != null)
                {
                    _errorCreditObjects[i].SetActive(true);
                }
            }
        }

        private void Func_ClearAllSection()
        {
            for (int i = 0; i < _regDateSectionTexts.Length; i++)
            {
                if (_regDateSectionTexts[i] != null) _regDateSectionTexts[i].text = null;
            }
            for (int i = 0; i < _typeSectionTexts.Length; i++)
            {
                if (_typeSectionTexts[i] != null) _typeSectionTexts[i].text = null;
            }
            for (int i = 0; i < _descSectionTexts.Length; i++)
            {
                if (_descSectionTexts[i] != null) _descSectionTexts[i].text = null;
            }
            for (int i = 0; i < _amountSectionTexts.Length; i++)
            {
                if (_amountSectionTexts[i] != null) _amountSectionTexts[i].text = null;
            }
            for (int i = 0; i < _balanceSectionTexts.Length; i++)
            {
                if (_balanceSectionTexts[i] != null) _balanceSectionTexts[i].text = null;
            }
        }
    }
}
