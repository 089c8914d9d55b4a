/*
 * Broadcaster for license entities that also keeps the last raised entity, so late subscribers can
 * read it through LastLicenseEntity.
 */
using Allavex.Framework.Core.Events;
using Allavex.Framework.Core.Network.Data;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    [CreateAssetMenu(fileName = "GP_LicenseVerifyBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_LicenseVerifyBroadcaster")]
    public class GP_LicenseVerifyBroadcaster : GP_EventBroadcaster<LicenseEntity>
        {
            private LicenseEntity _lastLicenseEntity = null;
            public LicenseEntity LastLicenseEntity => _lastLicenseEntity;

            public override void Func_Raise(LicenseEntity data)
            {
                // The entity is stored before forwarding, so a listener that reads
                // LastLicenseEntity during the raise sees this entity.
                _lastLicenseEntity = data;

                base.Func_Raise(data);
            }

            public void Func_ClearCache()
            {
                _lastLicenseEntity = null;
            }
        }
}
