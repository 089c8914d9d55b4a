/*
 * Keeps the window title equal to a string variable's runtime value, optionally followed by a
 * localized label for the build's app version. Start waits for localization, writes the title once
 * and then subscribes to locale changes so the label is re-localized; OnDestroy unsubscribes. In
 * the editor every update returns before touching the title.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.AppVersion;
using Allavex.Framework.Core.Variables;
using Allavex.Framework.Platforms.Windows;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_TitleBarTextChange : MonoBehaviour
    {
        [SerializeField]
        private GP_StringVariable _titleTextVariable;

        [SerializeField]
        private bool _withAppVersion;

        [SerializeField]
        private LocalizedString _internalLocale;

        [SerializeField]
        private LocalizedString _closedLocale;

        private async void Start()
        {
            await LocalizationSettings.InitializationOperation;

            // 초기화를 기다리는 동안 파괴되었다면 구독하지 않음
            if (this == null)
            {
                return;
            }

            Func_UpdateTitleBar();

            // Subscribing after the first write means each later locale change rewrites the title
            // with the newly localized label.
            LocalizationSettings.SelectedLocaleChanged += Func_OnChangedLocale;
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added has no effect, so this also runs correctly
            // when the object is destroyed before Start subscribes.
            LocalizationSettings.SelectedLocaleChanged -= Func_OnChangedLocale;
        }

        private void Func_OnChangedLocale(Locale locale)
        {
            Func_UpdateTitleBar();
        }

        private void Func_UpdateTitleBar()
        {
            if (Application.isEditor)
            {
                return;
            }

            if (_withAppVersion)
            {
                // With a title of "Launcher", a Closed build shows "Launcher (closed label)" and
                // an Internal build shows "Launcher (internal label)". Any other version shows the
                // plain title.
                switch (GP_BuildInfo.AppVersion)
                {
                    case AppVersion.Closed:
                        GP_WindowsUtility.Func_SetTitle($"{_titleTextVariable.runtimeValue} ({_closedLocale.GetLocalizedString()})");
                        return;
                    case AppVersion.Internal:
                        GP_WindowsUtility.Func_SetTitle($"{_titleTextVariable.runtimeValue} ({_internalLocale.GetLocalizedString()})");
                        return;
                    default:
                        GP_WindowsUtility.Func_SetTitle(_titleTextVariable.runtimeValue);
                        break;
                }
            }
            else
            {
                GP_WindowsUtility.Func_SetTitle(_titleTextVariable.runtimeValue);
            }
        }
    }
}
