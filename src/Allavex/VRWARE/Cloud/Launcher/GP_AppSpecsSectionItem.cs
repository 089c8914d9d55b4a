/*
 * One pooled row of the specs table, showing a section name with optional minimum and recommended
 * values. The pool's spawn and despawn hooks blank the texts, and Func_SetActive hides a row
 * without deactivating it.
 */
using Allavex.Framework.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppSpecsSectionItem : MonoBehaviour, GP_IPoolable
    {
        [SerializeField, Header("- UI")] protected CanvasGroup _canvasGroup;
        [SerializeField] protected LayoutElement _layoutElement;
        [SerializeField] private TMP_Text _sectionText;
        [SerializeField] private GameObject _minimumUI;
        [SerializeField] private TMP_Text _minimumValueText;
        [SerializeField] private GameObject _recommendedUI;
        [SerializeField] private TMP_Text _recommendedValueText;

        public void Func_Initialize(string section, string recommended, string minimum = null)
        {
            _sectionText.text = section;
            _minimumValueText.text = minimum;
            _recommendedValueText.text = recommended;

            // Each value row is shown only when its text reads back as non-null after assignment,
            // so leaving minimum at its default is meant to hide the minimum row.
            _minimumUI.SetActive(_minimumValueText.text != null);
            _recommendedUI.SetActive(_recommendedValueText.text != null);
        }

        public void Func_OnDespawn()
        {
            _sectionText.text = null;
            _minimumValueText.text = null;
            _recommendedValueText.text = null;
        }

        public void Func_OnSpawn()
        {
            _sectionText.text = null;
            _minimumValueText.text = null;
            _recommendedValueText.text = null;
        }

        public void Func_SetActive(bool active)
        {
            // Hiding uses alpha, raycast blocking and ignoreLayout, so a hidden row is not drawn,
            // takes no clicks and takes no space in the layout.
            _canvasGroup.alpha = active ? 1 : 0;
            _canvasGroup.blocksRaycasts = active;
            _layoutElement.ignoreLayout = !active;
        }
    }
}
