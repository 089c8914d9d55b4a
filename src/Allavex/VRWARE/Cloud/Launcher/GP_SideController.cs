/*
 * Handles the launcher side panel's settings: color theme, language, product switching and app
 * info refresh. On Awake it can hide the panel at once, then restores the theme saved in
 * PlayerPrefs, or light when nothing was saved. Each theme setter activates a uPalette theme,
 * stores its id and updates the panel toggle. The save must follow activation because it reads the
 * active theme. Language setters change LocalizationSettings.SelectedLocale, and switching
 * products stores a license type string before reloading the launcher scene.
 */
using Allavex.Framework.Core;
using Microsoft.Win32;
using uPalette.Generated;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_SideController : MonoBehaviour
    {
        [Header("- UI")]
        [SerializeField]
        private GP_SideView _view;

        [Header("- 라이선스 검증을 위해 시작 시 View 숨기기")]
        [SerializeField]
        private bool _onAwakeHideViewForLicenseVerify = false;

        [SerializeField]
        private GP_AppInfoObserver _appInfoObserver;

        [SerializeField]
        private Allavex.Framework.ThemeSystem.GP_ThemeController _themeController;
   
        
        [Header("- 테마")]
        [SerializeField]
        private ColorTheme _darkModeTheme;

        [SerializeField]
        private ColorTheme _lightModeTheme;


        [Header("- 언어")]
        [SerializeField]
        private Locale koreanLang;

        [SerializeField]
        private Locale englishLang;

        /// <summary>
        /// Windows per-user personalization key; its AppsUseLightTheme DWORD is 1 for light apps
        /// and 0 for dark.
        /// </summary>
        private const string RegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string ValueName = "AppsUseLightTheme";
        /// <summary>
        /// PlayerPrefs key holding the uPalette theme id last written by Func_SaveCurrentTheme.
        /// </summary>
        private const string LocalUserTheme = "USER_COLOR_THEME";

        private void Awake()
        {
            if (_onAwakeHideViewForLicenseVerify)
            {
                _view.Func_HideView(0f);
            }

            Func_Initialize();
        }
        
        /// <summary>
        /// The static type is set before the pools are cleared and the launcher scene reloads, so
        /// it is already in place when that scene starts.
        /// </summary>
        public void Func_LoadVrwareCloud()
        {
            GP_LicenseController.NextVerifyLicenseType = "cloud";
            GP_MonoSingleton<GP_PoolManager>.Instance.Func_ClearPools();
            GP_MonoSingleton<GP_AddressablesSceneManager>.Instance.Func_LoadSceneAsync("launcher", true);
        }

        public void Func_LoadVrware365()
        {
            GP_LicenseController.NextVerifyLicenseType = "vrware365";
            GP_MonoSingleton<GP_PoolManager>.Instance.Func_ClearPools();
            GP_MonoSingleton<GP_AddressablesSceneManager>.Instance.Func_LoadSceneAsync("launcher", true);
        }

        /// <summary>
        /// A saved id that is empty or matches neither theme applies nothing, so the palette and
        /// toggle keep their current state; only a missing key falls back to light.
        /// </summary>
        private void Func_Initialize()
        {
            if (PlayerPrefs.HasKey(LocalUserTheme))
            {
                var savedColorTheme = PlayerPrefs.GetString(LocalUserTheme, null);
                if (!string.IsNullOrEmpty(savedColorTheme))
                {
                    if (_darkModeTheme.ToThemeId() == savedColorTheme)
                    {
                        Func_SetDarkTheme();
                        return;
                    }

                    if (_lightModeTheme.ToThemeId() == savedColorTheme)
                    {
                        Func_SetLightTheme();
                        return;
                    }
                }
            }
            else
            {
                Func_SetLightTheme();
            }
        }

        /// <summary>
        /// A value other than 0 or 1, or a missing value or key, leaves the theme unchanged.
        /// </summary>
        public void Func_SetSystemTheme()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                if (key != null)
                {
                    var value = key.GetValue(ValueName);
                    if (value != null)
                    {
                        int systemValue = (int)value;
                        if (systemValue == 1)
                        {
                            Func_SetLightTheme();
                        }
                        else if(systemValue == 0)
                        {
                            Func_SetDarkTheme();
                        }
                    }
                }
            }
        }
        public void Func_SetDarkTheme()
        {
            uPalette.Runtime.Core.PaletteStore.Instance.ColorPalette.SetActiveTheme(_darkModeTheme.ToThemeId());
            Func_SaveCurrentTheme();
            _view.Func_UpdateColorThemeToggle(true);
        }

        public void Func_SetLightTheme()
        {
            uPalette.Runtime.Core.PaletteStore.Instance.ColorPalette.SetActiveTheme(_lightModeTheme.ToThemeId());
            Func_SaveCurrentTheme();
            _view.Func_UpdateColorThemeToggle(false);
        }

        /// <summary>
        /// Writes only when the active theme is one of the two configured ones, so no other palette
        /// theme is ever stored.
        /// </summary>
        public void Func_SaveCurrentTheme()
        {
            if (_darkModeTheme.ToThemeId() == uPalette.Runtime.Core.PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id)
            {
                PlayerPrefs.SetString(LocalUserTheme, _darkModeTheme.ToThemeId());
                PlayerPrefs.Save();
            }
            else if (_lightModeTheme.ToThemeId() == uPalette.Runtime.Core.PaletteStore.Instance.ColorPalette.ActiveTheme.Value.Id)
            {
                PlayerPrefs.SetString(LocalUserTheme, _lightModeTheme.ToThemeId());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Setting the locale raises SelectedLocaleChanged, which makes GP_MyPageLicenseController
        /// fetch and re-render the license page.
        /// </summary>
        public void Func_SetKoreanLang()
        {
            LocalizationSettings.SelectedLocale = koreanLang;
        }

        public void Func_SetEnglishLang()
        {
            LocalizationSettings.SelectedLocale = englishLang;
        }

        /// <summary>
        /// Logs a notice and re-runs _appInfoObserver; Func_SetAppInfoVer2 does exactly the same.
        /// </summary>
        public void Func_SetAppInfoVer1()
        {
            Debug.Log("미지원");
            _appInfoObserver.Func_Observe();
        }

        public void Func_SetAppInfoVer2()
        {
            Debug.Log("미지원");
            _appInfoObserver.Func_Observe();
        }
    }
}
