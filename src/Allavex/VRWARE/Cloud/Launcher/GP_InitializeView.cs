/*
 * Drives the launcher's loading screen and its single notice popup: a loading panel with a
 * progress slider, plus a popup whose text, confirm callback and localization key are held in
 * fields between a Show call and Func_ClearPopup. Func_InitializeView must run first; it wires the
 * confirm button (invoke the stored callback, then clear), the quit button (hand off to
 * _controller) and the locale-change handler. The two localized Show methods record which template
 * they used, so a language switch while the popup is open rebuilds the text from that template.
 */
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_InitializeView : GP_View
    {
        [SerializeField] private GP_InitializeController _controller;

        [Header("- 로딩 UI")]
        [SerializeField] private GameObject _loadingUI;
        [SerializeField] private Slider _loadingBar;

        [Header("- 알림 팝업")]
        [SerializeField] private GameObject _notifyPopupUI;
        [SerializeField] private TMP_Text _notifyPopupText;
        [SerializeField] private Button _notifyPopupConfirmButton;
        [SerializeField] private Button _notifyPopupQuitButton;
        [SerializeField] private LocalizedString _failedLoadingAssetsLocale;
        [SerializeField] private LocalizedString _requiredUpdateLocale;

        private Action _notifyPopupConfirmButtonEvent;

        /// <summary>
        /// The raw text and the template key are kept so Func_OnChangedLocale can rebuild the
        /// message in the new language without the caller showing it again.
        /// </summary>
        private string _currentPopupNotifyText;
        private long _currentPopupLocaleKeyId;
        
        public override void Func_InitializeView()
        {
            _notifyPopupConfirmButton.onClick.AddListener(() =>
            {
                // The callback runs before Func_ClearPopup nulls it, so each callback added by a
                // Show call fires on one confirm press and is then dropped.
                _notifyPopupConfirmButtonEvent?.Invoke();
                Func_ClearPopup();
            });

            _notifyPopupQuitButton.onClick.AddListener(() =>
            {
                _controller.Func_Quit();
            });

            // LocalizationSettings.SelectedLocaleChanged is static, so this handler stays
            // registered until OnDestroy removes it.
            LocalizationSettings.SelectedLocaleChanged += Func_OnChangedLocale;
        }

        protected override void OnDestroy()
        {
            // Without this the static event would keep calling into this view after it is
            // destroyed, touching its destroyed UI references.
            LocalizationSettings.SelectedLocaleChanged -= Func_OnChangedLocale;
            base.OnDestroy();
        }

        private void Func_OnChangedLocale(UnityEngine.Localization.Locale locale)
        {
            // The stored key id chooses the template. The failed-loading template gets the raw
            // text reinserted into its format slot; the update template needs no argument.
            if (_currentPopupLocaleKeyId == _failedLoadingAssetsLocale.TableEntryReference.KeyId)
            {
                _notifyPopupText.text = string.Format(_failedLoadingAssetsLocale.GetLocalizedString(), _currentPopupNotifyText);
            }

            if (_currentPopupLocaleKeyId == _requiredUpdateLocale.TableEntryReference.KeyId)
            {
                _notifyPopupText.text = _requiredUpdateLocale.GetLocalizedString();
            }
        }

        public void Func_ShowPopup(string notifyText, Action confirmEvent)
        {
            _notifyPopupUI.SetActive(true);
            _currentPopupNotifyText = notifyText;
            _notifyPopupText.text = notifyText;
            // Callbacks are combined with +=, so two Show calls with no clear in between leave
            // both callbacks to run on the next confirm.
            _notifyPopupConfirmButtonEvent += confirmEvent;
        }

        public void Func_ShowFailedLoadingAssetPopup(string notifyText, Action confirmEvent)
        {
            _notifyPopupUI.SetActive(true);
            _currentPopupNotifyText = notifyText;
            // The localized entry is a composite format string. If it reads "Failed: {0}" and
            // notifyText is "scene", the popup shows "Failed: scene".
            _notifyPopupText.text = string.Format(_failedLoadingAssetsLocale.GetLocalizedString(), notifyText);
            _notifyPopupConfirmButtonEvent += confirmEvent;
            _currentPopupLocaleKeyId = _failedLoadingAssetsLocale.TableEntryReference.KeyId;
        }

        public void Func_ShowRequiredUpdatePopup(Action confirmEvent)
        {
            _notifyPopupUI.SetActive(true);
            _notifyPopupText.text = _requiredUpdateLocale.GetLocalizedString();
            _notifyPopupConfirmButtonEvent += confirmEvent;
            _currentPopupLocaleKeyId = _requiredUpdateLocale.TableEntryReference.KeyId;
        }

        public void Func_ClearPopup()
        {
            _notifyPopupConfirmButtonEvent = null;
            _notifyPopupUI.SetActive(false);
            _notifyPopupText.text = null;
            _currentPopupNotifyText = null;
            // Setting the key to -1 stops Func_OnChangedLocale from rewriting the cleared text, as
            // long as neither template's key id is -1.
            _currentPopupLocaleKeyId = -1;
        }

        public void Func_ShowLoadingUI()
        {
            _loadingUI.SetActive(true);
        }

        public void Func_HideLoadingUI()
        {
            _loadingUI.SetActive(false);
        }

        public void Func_SetLoadingBar(float progress)
        {
            _loadingBar.value = progress;
        }
    }
}
