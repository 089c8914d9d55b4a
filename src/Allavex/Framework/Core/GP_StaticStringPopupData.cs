/*
 * Inspector-editable popup data that returns fixed strings and the negative-button flag stored in
 * the asset.
 */
using UnityEngine;

namespace Allavex.Framework.Core
{
    [CreateAssetMenu(
        fileName = "GP_StaticStringPopupData",
        menuName = "Allavex/ScriptableObject/Locale/GP_StaticStringPopupData")]
    public class GP_StaticStringPopupData : GP_BasePopupData
    {
        [SerializeField] private string _titleText;
        /// <summary>
        /// Shows the description as a multi-line field with up to 10 visible lines.
        /// </summary>
        [TextArea(0, 10)]
        [SerializeField] private string _descriptionText;
        [SerializeField] private string _positiveButtonText;
        [SerializeField] private string _negativeButtonText;
        /// <summary>
        /// When false, the view deactivates the negative button.
        /// </summary>
        [SerializeField] private bool _useNegativeButton;

        public override string TitleText => _titleText;
        public override string DescriptionText => _descriptionText;
        public override string PositiveButtonText => _positiveButtonText;
        public override string NegativeButtonText => _negativeButtonText;
        public override bool UseNegativeButton => _useNegativeButton;
    }
}
