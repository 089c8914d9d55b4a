/*
 * A view for the update flow that shows download progress and a single reusable popup whose
 * confirm action comes from the caller. Each Func_ShowPopup method fills the text from a localized
 * string, adds the confirm action to a shared delegate and records the string's key id.
 * Func_OnChangedLocale uses that id to rebuild the text when the language changes, and
 * Func_ClearPopup resets all of it. The cancel button always goes to the controller's exit path,
 * while confirm runs whatever was registered.
 */
using System;
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    /// <summary>
    /// Custom 팩토리를 통해 생성된 UIManager는 View Prefab의 이름을 변경할 수 없다.
    /// 따라서 기존 Launcher UI 에서 GP_UpdateUI 라는 이름으로 프리팹 이름을 변경한
    /// 뒤 Instantiate 하면 Allavex.Framework.Core.UI.GP_View 를 참조해야 하므로
    /// View 도 복사해서 작성한다. 
    /// </summary>
    public class GP_UpdateView : GP_View
    {
        [SerializeField] private GP_UpdateController _controller = null;
        
        [Header("- 업데이트 UI")]
        [SerializeField] private GameObject _updateDownloadUI = null;
        [SerializeField] private TMP_Text _updateDownloadingText = null;
        [SerializeField] private Slider _updateFileDownloadProgressBar = null;
        
        [Header("- 팝업")]
        [SerializeField] private GameObject _popupUI = null;
        [SerializeField] private TMP_Text _popupText = null;
        [SerializeField] private Button _popupConfirmButton = null;
        [SerializeField] private Button _popupCancelButton = null;
        [SerializeField] private LocalizedString _popupAskFileDownloadLocale = null;
        [SerializeField] private LocalizedString _popupNotEnoughFreeSpaceLocale = null;
        [SerializeField] private LocalizedString _popupNotMatchFileLocale = null;
        [SerializeField] private LocalizedString _popupNotFoundLocale = null;
        [SerializeField] private LocalizedString _popupInstallLocale = null;
        /// <summary>
        /// Every show method adds to this with +=, so actions from several shows before a clear all
        /// run on one confirm.
        /// </summary>
        private Action _popupConfirmButtonEvent = null;
        /// <summary>
        /// Kept so the ask-download text, which formats the size into its localized template, can
        /// be rebuilt on a locale change.
        /// </summary>
        private string _currentPopupFileSize = null;
        /// <summary>
        /// Key id of the localized string on screen; Func_ClearPopup sets it to -1 so that no
        /// locale branch matches while the popup is closed.
        /// </summary>
        private long _currentPopupLocaleKeyId;
        
        public override void Func_InitializeView()
        {
            // The action is copied and the popup cleared before invoking, so an action that opens
            // a new popup is not wiped by the clear.
            _popupConfirmButton.onClick.AddListener(() =>
            {
                var confirmEvent = _popupConfirmButtonEvent;
                Func_ClearPopup();
                confirmEvent?.Invoke();
            });
            
            _popupCancelButton.onClick.AddListener(() =>
            {
                _controller.Func_ExitUpdate();
            });
            
            // Unsubscribed in OnDestroy; without that, the static event would keep calling into a
            // destroyed view.
            LocalizationSettings.SelectedLocaleChanged += Func_OnChangedLocale;
        }
        
        protected override void OnDestroy()
        {
            LocalizationSettings.SelectedLocaleChanged -= Func_OnChangedLocale;
            
            base.OnDestroy();
        }
        
        /// <summary>
        /// Compares the stored key id with each popup's string and reloads the localized text for
        /// the match; for example, after Func_ShowPopupNotFound, a language switch reloads only the
        /// not-found text.
        /// </summary>
        private void Func_OnChangedLocale(UnityEngine.Localization.Locale locale)
        {
            if (_currentPopupLocaleKeyId == _popupAskFileDownloadLocale.TableEntryReference.KeyId)
            {
                // The template takes the file size as {0}, so a template such as Download {0}?
                // with the size 120 MB reads Download 120 MB?.
                _popupText.text = string.Format(_popupAskFileDownloadLocale.GetLocalizedString(), _currentPopupFileSize);
            }
            
            if (_currentPopupLocaleKeyId == _popupNotEnoughFreeSpaceLocale.TableEntryReference.KeyId)
            {
                _popupText.text = _popupNotEnoughFreeSpaceLocale.GetLocalizedString();
            }
            
            if (_currentPopupLocaleKeyId == _popupNotMatchFileLocale.TableEntryReference.KeyId)
            {
                _popupText.text = _popupNotMatchFileLocale.GetLocalizedString();
            }
            
            if (_currentPopupLocaleKeyId == _popupNotFoundLocale.TableEntryReference.KeyId)
            {
                _popupText.text = _popupNotFoundLocale.GetLocalizedString();
            }

            if (_currentPopupLocaleKeyId == _popupInstallLocale.TableEntryReference.KeyId)
            {
                _popupText.text = _popupInstallLocale.GetLocalizedString();
            }
        }
        
        public void Func_ShowDownloadingUI()
        {
            _updateDownloadUI.SetActive(true);
        }
        
        public void Func_HideDownloadingUI()
        {
            _updateDownloadUI.SetActive(false);
        }
        
        public void Func_SetDownloadingText(string text)
        {
            _updateDownloadingText.text = text;
        }
        
        public void Func_UpdateDownloadProgress(float value)
        {
            // The value goes straight to the slider, which clamps it to the slider's min and max
            // range.
            _updateFileDownloadProgressBar.value = value;
        }
        
        public void Func_ShowPopupAskFileDownload(string fileSize, Action confirmEvent)
        {
            _popupUI.SetActive(true);
            // Stores fileSize for the locale handler before formatting it into the localized
            // template.
            _currentPopupFileSize = fileSize;
            
            _popupText.text = string.Format(_popupAskFileDownloadLocale.GetLocalizedString(), fileSize);
            _popupConfirmButtonEvent += confirmEvent;
            
            _currentPopupLocaleKeyId = _popupAskFileDownloadLocale.TableEntryReference.KeyId;
        }
        
        public void Func_ShowPopupNotEnoughFreeSpace(Action confirmEvent)
        {
            _popupUI.SetActive(true);
            _popupText.text = _popupNotEnoughFreeSpaceLocale.GetLocalizedString();
            _popupConfirmButtonEvent += confirmEvent;
            _currentPopupLocaleKeyId = _popupNotEnoughFreeSpaceLocale.TableEntryReference.KeyId;
        }
        
        public void Func_ShowPopupNotMatchFile(Action confirmEvent)
        {
            _popupUI.SetActive(true);
            _popupText.text = _popupNotMatchFileLocale.GetLocalizedString();
            _popupConfirmButtonEvent += confirmEvent;
            _currentPopupLocaleKeyId = _popupNotMatchFileLocale.TableEntryReference.KeyId;
        }
        
        public void Func_ShowPopupNotFound(Action confirmEvent)
        {
            _popupUI.SetActive(true);
            _popupText.text = _popupNotFoundLocale.GetLocalizedString();
            _popupConfirmButtonEvent += confirmEvent;
            _currentPopupLocaleKeyId = _popupNotFoundLocale.TableEntryReference.KeyId;
        }
        
        public void Func_ShowPopupInstall(Action confirmEvent)
        {
            _popupUI.SetActive(true);
            _popupText.text = _popupInstallLocale.GetLocalizedString();
            _popupConfirmButtonEvent += confirmEvent;
            _currentPopupLocaleKeyId = _popupInstallLocale.TableEntryReference.KeyId;
        }

        public void Func_ClearPopup()
        {
            // Drops every registered confirm action, hides the popup and forgets the text and key,
            // so the locale handler no longer rewrites it.
            _popupConfirmButtonEvent = null;
            _popupUI.SetActive(false);
            _popupText.text = null;
            _currentPopupFileSize = null;
            _currentPopupLocaleKeyId = -1;
        }
    }
}
