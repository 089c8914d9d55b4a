using UnityEngine;

namespace Allavex.Framework.Core
{
    // 팝업창에 표시할 문자열과 버튼 사용 여부를 제공하는 기본 데이터
    public abstract class GP_BasePopupData : ScriptableObject
    {
        /// <summary>
        /// Each popup asset supplies its strings and the second-button flag through these read-only
        /// properties.
        /// </summary>
        public abstract string TitleText { get; }
        public abstract string DescriptionText { get; }
        public abstract string PositiveButtonText { get; }
        public abstract string NegativeButtonText { get; }
        public abstract bool UseNegativeButton { get; }
    }
}
