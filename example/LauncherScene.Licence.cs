// The launcher scene's licence pieces (issue 6): the licence controller that verifies the licence on the user
// information login hands over, and the validators whose events show the views their controllers hid at Awake.
using Allavex.Framework.Core.UI;
using Allavex.Framework.Locale;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using UnityEngine.Events;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static partial class LauncherScenes
    {
        static partial void BuildLicence(LauncherParts parts)
        {
            var popup = ScriptableObject.CreateInstance<GP_LocalizedStringPopupData>()
                .Set("_titleText", Loc("license_failed_title"))
                .Set("_descriptionText", Loc("license_failed_desc"))
                .Set("_positiveButtonText", Loc("license_failed_ok"))
                .Set("_negativeButtonText", Loc("license_failed_ok"))
                .Set("_useNegativeButton", false);
            popup.name = "GP_FailedLicenseVerifyPopupData";
            Go("LicenseController").AddComponent<GP_LicenseController>()
                .Set("_userInformationBroadcaster", SharedAssets.UserInformation)
                .Set("_licenseVerifyBroadcaster", SharedAssets.LicenseVerify)
                .Set("_failedLicenseVerifyPopup", popup);

            // Each service's validator shows the launcher's views when the verified licence is of its type, and
            // removes its own my page (views and controllers) when it is of another type.
            foreach (var type in new[] { "cloud", "vrware365" })
            {
                var matched = new UnityEvent();
                foreach (var view in new[] { parts.TopView, parts.SideView, parts.AppView })
                    if (view) matched.AddListener(() => view.Func_ShowView(0f));
                // Without a licence scope the Metatree home panel (its links lead to a licence) shows too.
                var unknownScope = new UnityEvent();
                if (parts.MetatreeView) unknownScope.AddListener(() => parts.MetatreeView.Func_ShowView(0f));
                Go(type + "LicenseValidator").AddComponent<GP_LicenseValidator>()
                    .Set("_licenseVerifyBroadcaster", SharedAssets.LicenseVerify)
                    .Set("_licenseType", type)
                    .Set("_onLicenseMatched", matched)
                    .Set("_onLicenseMismatched", Event(() => Object.Destroy(parts.MyPages[type])))
                    .Set("_onLicenseAllScope", new UnityEvent())
                    .Set("_onLicenseSingleScope", new UnityEvent())
                    .Set("_onLicenseUnknownScope", unknownScope);
            }
        }
    }
}
