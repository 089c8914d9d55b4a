/*
 * Verifies the member's license each time user information arrives and publishes the result on a
 * shared broadcaster. Awake subscribes to user information. The async handler calls the license
 * API and raises the returned entity. OnDestroy unsubscribes and empties the broadcaster's cached
 * entity.
 */
using Allavex.Framework.Core.Network.Data;
using Allavex.Framework.Locale;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_LicenseController : MonoBehaviour
        {
            /// <summary>
            /// One-shot override shared by every instance: when non-null, the next verification
            /// uses this type instead of the member's own, and it is reset to null after that call
            /// returns.
            /// </summary>
            public static string NextVerifyLicenseType = null;

            [SerializeField]
            private GP_UserInformationBroadcaster _userInformationBroadcaster;

            [SerializeField]
            private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;


            [SerializeField]
            private GP_LocalizedStringPopupData _failedLicenseVerifyPopup;


            private void Awake()
            {
                _userInformationBroadcaster.Func_RegisterListener(Func_OnUserInformation);
            }
            private void OnDestroy()
            {
                _userInformationBroadcaster.Func_UnregisterListener(Func_OnUserInformation);

                _licenseVerifyBroadcaster.Func_ClearCache();
            }


            private async void Func_OnUserInformation(UserInformation userInformation)
            {
                if (NextVerifyLicenseType != null)
                {
                    var licenseEntity = await Framework.Core.Network.GP_ApiSelector.Service.Func_VerifyLicenseAsync(userInformation.Member.MemberIdx, NextVerifyLicenseType);
                    NextVerifyLicenseType = null;

                    _licenseVerifyBroadcaster.Func_Raise(licenseEntity);
                }
                else
                {
                    var licenseEntity = await Framework.Core.Network.GP_ApiSelector.Service.Func_VerifyLicenseAsync(userInformation.Member.MemberIdx, userInformation.License.LicenseType);

                    _licenseVerifyBroadcaster.Func_Raise(licenseEntity);
                }
            }
        }
}
