/*
 * Popup data whose title, description and button texts come from LocalizedString fields, looked up
 * again on every property read so they follow the locale selected at that moment; only the
 * negative-button switch is a plain serialized flag returned as stored.
 */
using Allavex.Framework.Core;
using UnityEngine;
using UnityEngine.Localization;

namespace Allavex.Framework.Locale
{
    // 팝업창에 표시할 문자열을 현재 언어의 LocalizedString에서 가져오는 데이터
    [CreateAssetMenu(
        fileName = "GP_LocalizedStringPopupData",
        menuName = "Allavex/ScriptableObject/Locale/GP_LocalizedStringPopupData")]
    public class GP_LocalizedStringPopupData : GP_BasePopupData
    {
        [SerializeField] private LocalizedString _titleText;
        [SerializeField] private LocalizedString _descriptionText;
        [SerializeField] private LocalizedString _positiveButtonText;
        [SerializeField] private LocalizedString _negativeButtonText;
        [SerializeField] private bool _useNegativeButton;

        /// <summary>
        /// The lookup runs on each get, so the result is not cached.
        /// </summary>
        public override string TitleText => _titleText.GetLocalizedString();
        public override string DescriptionText => _descriptionText.GetLocalizedString();
        public override string PositiveButtonText => _positiveButtonText.GetLocalizedString();
        public override string NegativeButtonText => _negativeButtonText.GetLocalizedString();
        public override bool UseNegativeButton => _useNegativeButton;
    }
}
