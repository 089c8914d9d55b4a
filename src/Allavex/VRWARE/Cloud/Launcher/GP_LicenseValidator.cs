/*
 * Turns a verified license into serialized UnityEvents. Each verification fires one of matched or
 * mismatched, depending on whether the entity's license type equals the configured type. It then
 * fires one of the all, single or unknown scope events. Awake also replays the broadcaster's
 * cached entity, so a validator created after verification still reacts.
 */
using Allavex.Framework.Core.Network.Data;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_LicenseValidator : MonoBehaviour
        {
            [SerializeField]
            private GP_LicenseVerifyBroadcaster _licenseVerifyBroadcaster;

            [SerializeField]
            private string _licenseType;

            [SerializeField]
            private UnityEngine.Events.UnityEvent _onLicenseMatched;
            [SerializeField]
            private UnityEngine.Events.UnityEvent _onLicenseMismatched;


            [SerializeField]
            private UnityEngine.Events.UnityEvent _onLicenseAllScope;
            [SerializeField]
            private UnityEngine.Events.UnityEvent _onLicenseSingleScope;
            [SerializeField]
            private UnityEngine.Events.UnityEvent _onLicenseUnknownScope;


            private void Awake()
            {
                _licenseVerifyBroadcaster.Func_RegisterListener(Func_OnLicenseVerify);

                // Without this replay, a validator created after Func_Raise would wait for the
                // next verification. A null cache means nothing has been raised since the last
                // clear.
                if(_licenseVerifyBroadcaster.LastLicenseEntity != null)
                {
                    Func_OnLicenseVerify(_licenseVerifyBroadcaster.LastLicenseEntity);
                }
            }

            private void OnDestroy()
            {
                _licenseVerifyBroadcaster.Func_UnregisterListener(Func_OnLicenseVerify);
            }


            private void Func_OnLicenseVerify(LicenseEntity licenseEntity)
            {
                Debug.Log($"{licenseEntity.LicenseType}\t{licenseEntity.LicenseType == _licenseType}");
                // This is plain string equality, so it is case-sensitive, and a null _licenseType
                // matches only a null LicenseType.
                if (licenseEntity.LicenseType == _licenseType)
                {
                    _onLicenseMatched?.Invoke();
                }
                else
                {
                    _onLicenseMismatched?.Invoke();
                }

                // AllScope wins when both flags are true. A null or false flag falls through, so
                // when both are missing the unknown scope fires.
                if (licenseEntity.AllScope.HasValue == true && licenseEntity.AllScope.Value == true)
                {
                    Func_OnLicenseAllScope();
                }
                else if (licenseEntity.SingleScope.HasValue == true && licenseEntity.SingleScope.Value == true)
                {
                    Func_OnLicenseSingleScope();
                }
                else
                {
                    Func_OnLicenseUnknownScope();
                }
            }

            private void Func_OnLicenseAllScope()
            {
                _onLicenseAllScope?.Invoke();
            }
            private void Func_OnLicenseSingleScope()
            {
                _onLicenseSingleScope?.Invoke();
            }
            private void Func_OnLicenseUnknownScope()
            {
                _onLicenseUnknownScope?.Invoke();
            }
        }
}
