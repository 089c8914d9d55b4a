/*
 * Shows an app's specification dialog. Opening stores the app data, sets the title and returns the
 * previous tabs and rows to the pool. It then builds one toggle tab per specs detail plus the rows
 * of the first detail. Changing a tab clears the rows and rebuilds them from that tab's detail.
 */
using System.Collections.Generic;
using Allavex.Framework.Core;
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppSpecsView : GP_View
    {
        [SerializeField, Header("- Title")] private TMP_Text _titleText;
        [SerializeField] private LocalizedString _titleLocale;
        [SerializeField, Header("- Button")] private Button _closeButton;

        [SerializeField, Header("- Specs UI")] private CanvasGroup _specsUI;
        [SerializeField] private GameObject _minimumSpecs;
        [SerializeField] private GameObject _recommendedSpecs;

        [SerializeField, Header("- Specs Tab UI")] private Toggle _specsTabPrefab;
        [SerializeField] private RectTransform _specsTabParent;

        [SerializeField, Header("- Specs Value UI")]
        private GP_AppSpecsSectionItem _specsSectionItemPrefab;

        [SerializeField] private RectTransform _specsItemParent;

        private AppSpecsData _currentAppSpecsData;
        private string _currentAppName;
        private Color _currentAppColor;
        /// <summary>
        /// Pooled objects currently in use. The clear methods release each one to GP_PoolManager
        /// and then empty the list.
        /// </summary>
        private List<Toggle> _createdSpecsToggles = new();
        private List<GP_AppSpecsSectionItem> _createdSpecsSectionItems = new();

        public override void Func_InitializeView()
        {
            _closeButton.onClick.AddListener(Func_CloseAppSpecs);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _createdSpecsToggles.Clear();
            _createdSpecsSectionItems.Clear();
        }

        public void Func_OpenAppSpecs(string appName, Color appColor, AppSpecsData appSpecsData)
        {
            _currentAppName = appName;
            _currentAppColor = appColor;
            _currentAppSpecsData = appSpecsData;
            _specsUI.gameObject.SetActive(true);

            _titleText.text = string.Format(_titleLocale.GetLocalizedString(), _currentAppName);

            // Clearing before creating means the lists hold only this open's objects. The tabs are
            // built next, so toggle index 0 exists below.
            Func_ClearAppSpecsTab();
            Func_ClearAppSpecsDetail();

            Func_CreateAppSpecsTab(_currentAppColor, _currentAppSpecsData);
            // Requires at least one specs detail; an empty SpecsDetails list fails at index 0
            // here.
            Func_CreateAppSpecsDetail(_currentAppSpecsData.SpecsDetails[0]);
            // Turning the first tab on may raise its onValueChanged, which rebuilds the same first
            // detail's rows.
            _createdSpecsToggles[0].isOn = true;
        }

        public void Func_CloseAppSpecs()
        {
            _specsUI.gameObject.SetActive(false);
        }

        private void Func_ClearAppSpecsTab()
        {
            if (_createdSpecsToggles.Count > 0)
            {
                for (int i = 0; i < _createdSpecsToggles.Count; i++)
                {
                    GP_PoolManager.Instance.Func_Release(_createdSpecsToggles[i]);
                }
            }

            _createdSpecsToggles.Clear();
        }

        private void Func_ClearAppSpecsDetail()
        {
            if (_createdSpecsSectionItems.Count > 0)
            {
                for (int i = 0; i < _createdSpecsSectionItems.Count; i++)
                {
                    GP_PoolManager.Instance.Func_Release(_createdSpecsSectionItems[i]);
                }
            }

            _createdSpecsSectionItems.Clear();
        }

        private void Func_CreateAppSpecsTab(Color appColor, AppSpecsData appSpecsData)
        {
            for (int i = 0; i < appSpecsData.SpecsDetails.Count; i++)
            {
                var specsTab = GP_PoolManager.Instance.Func_Get(_specsTabPrefab, _specsTabParent);
                // Moving each pooled tab to the end keeps the tabs in SpecsDetails order even when
                // the pool hands back a previously used object.
                specsTab.transform.SetAsLastSibling();
                specsTab.graphic.color = appColor;
                specsTab.GetComponentInChildren<TMP_Text>().text = appSpecsData.SpecsDetails[i].Title;
                _createdSpecsToggles.Add(specsTab);

                // Copying i gives each listener its own index; capturing the loop variable would
                // make every tab see the final loop value.
                int index = i;
                // Pooled toggles keep listeners from earlier opens, so those are removed before
                // adding the one for this detail.
                specsTab.onValueChanged.RemoveAllListeners();
                specsTab.onValueChanged.AddListener(isOn =>
                {
                    // The isOn value is not checked, so the rows are rebuilt on every change of
                    // this toggle.
                    Func_ClearAppSpecsDetail();
                    Func_CreateAppSpecsDetail(appSpecsData.SpecsDetails[index]);
                });
            }
        }

        private void Func_CreateAppSpecsDetail(AppSpecsData.AppSpecsDetail appSpecsDetail)
        {
            bool hasMinimumSpec = false;
            for (int i = 0; i < appSpecsDetail.Specs.Count; i++)
            {
                var specsItem = GP_PoolManager.Instance.Func_Get(_specsSectionItemPrefab, _specsItemParent);
                specsItem.transform.SetAsLastSibling();
                specsItem.Func_Initialize(appSpecsDetail.Specs[i].Section, appSpecsDetail.Specs[i].Recommended,
                    appSpecsDetail.Specs[i].Minimum);
                _createdSpecsSectionItems.Add(specsItem);

                // The minimum header is shown when any spec has a non-empty minimum. For example,
                // minimums null, "" and "8GB" show it; all null or empty hide it.
                if (!hasMinimumSpec && string.IsNullOrEmpty(appSpecsDetail.Specs[i].Minimum) == false)
                    hasMinimumSpec = true;
            }

            _minimumSpecs.SetActive(hasMinimumSpec);
        }
    }
}
