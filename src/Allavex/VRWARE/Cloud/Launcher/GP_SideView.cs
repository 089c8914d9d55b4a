/*
 * Binds the side panel's shortcut buttons and its theme, language and app-info toggles to the
 * controller, and pushes state back onto the toggles with the notify-free setters so the
 * controller is not called back. Func_InitializeView wires the buttons and theme toggles and
 * clears the language and app-info listeners. Start waits for localization to finish initializing,
 * marks the language toggle that matches the selected locale, and only then attaches the language
 * and app-info handlers. Those handlers act only when a toggle turns on.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.UI;
using Allavex.Framework.TaskWrappers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_SideView : GP_View
    {
        [SerializeField]
        private GP_SideController _controller;

        [Header("- 바로가기 UI")]
        [SerializeField]
        private Button _shortcutVrwareCloudButton;

        [SerializeField]
        private Button _shortcutVrware365Button;

        [SerializeField]
        private Toggle _colorThemeDarkToggle;

        [SerializeField]
        private Toggle _colorThemeLightToggle;

        [SerializeField]
        private ToggleGroup _languageToggleGroup;

        [SerializeField]
        private Toggle _languageKoreanToggle;

        [SerializeField]
        private Toggle _languageEnglishToggle;

        [SerializeField]
        private ToggleGroup _appVersionToggleGroup;

        [SerializeField]
        private Toggle _appInfoVer1Toggle;

        [SerializeField]
        private Toggle _appInfoVer2Toggle;

        public override void Func_InitializeView()
        {
            _shortcutVrwareCloudButton.onClick.AddListener(() => _controller.Func_LoadVrwareCloud());
            _shortcutVrware365Button.onClick.AddListener(() => _controller.Func_LoadVrware365());
            // Clearing before adding leaves each theme toggle with exactly one handler even if
            // initialization runs more than once.
            _colorThemeDarkToggle.onValueChanged.RemoveAllListeners();
            _colorThemeLightToggle.onValueChanged.RemoveAllListeners();
            // The handler ignores isOn, so the controller is called whenever this toggle changes,
            // whether it turns on or off.
            _colorThemeDarkToggle.onValueChanged.AddListener(isOn => _controller.Func_SetDarkTheme());
            _colorThemeLightToggle.onValueChanged.AddListener(isOn => _controller.Func_SetLightTheme());
            // These listeners are only cleared here; Start attaches their handlers once the locale
            // is known.
            _languageKoreanToggle.onValueChanged.RemoveAllListeners();
            _languageEnglishToggle.onValueChanged.RemoveAllListeners();
            _appInfoVer1Toggle.onValueChanged.RemoveAllListeners();
            _appInfoVer2Toggle.onValueChanged.RemoveAllListeners();
        }

        private async void Start()
        {
            // SelectedLocale can only be read reliably after this operation completes.
            await LocalizationSettings.InitializationOperation;
            // The toggles are synced before any language handler exists, so the initial selection
            // cannot call back into the controller.
            Func_OnChangeLocale(LocalizationSettings.SelectedLocale);
            Func_OnChangeAppInfoVer();
            _languageKoreanToggle.onValueChanged.AddListener(isOn =>
            {
                // Guarding on isOn ignores the off event of the toggle being deselected, so a
                // switch from English to Korean makes one controller call, not two.
                if (isOn)
                {
                    _controller.Func_SetKoreanLang();
                }
            });
            _languageEnglishToggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    _controller.Func_SetEnglishLang();
                }
            });
            _appInfoVer1Toggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    _controller.Func_SetAppInfoVer1();
                }
            });
            _appInfoVer2Toggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    _controller.Func_SetAppInfoVer2();
                }
            });
        }

        /// <summary>
        /// The notify-free setters change only the visuals, so updating from controller state
        /// cannot trigger the theme handlers and loop back.
        /// </summary>
        public void Func_UpdateColorThemeToggle(bool isDark)
        {
            if (isDark)
            {
                _colorThemeDarkToggle.SetIsOnWithoutNotify(true);
                _colorThemeLightToggle.SetIsOnWithoutNotify(false);
            }
            else
            {
                _colorThemeDarkToggle.SetIsOnWithoutNotify(false);
                _colorThemeLightToggle.SetIsOnWithoutNotify(true);
            }
        }

        private void Func_OnChangeLocale(Locale locale)
        {
            if (locale == null)
            {
                return;
            }

            // Only the part before the first '-' is compared, so "en-US" and "en-GB" both give
            // "en", and "ko-KR" gives "ko".
            string localeCode = locale.Identifier.Code.Split('-')[0];
            // Any code other than "ko" or "en" leaves every language toggle off. Off callbacks
            // from this call are ignored by the isOn guards in the language handlers.
            _languageToggleGroup.SetAllTogglesOff();
            switch (localeCode)
            {
                case "ko":
                    _languageKoreanToggle.SetIsOnWithoutNotify(true);
                    break;
                case "en":
                    _languageEnglishToggle.SetIsOnWithoutNotify(true);
                    break;
            }
        }

        private void Func_OnChangeAppInfoVer()
        {

        }
    }
}
