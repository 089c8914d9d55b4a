/*
 * Creatable ScriptableObject event channel whose payload is a UserInformation value; it relies
 * entirely on the generic broadcaster base.
 */
using Allavex.Framework.Core.Events;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;

namespace Allavex.VRWARE.Cloud
{
    [CreateAssetMenu(fileName = "GP_UserInformationBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_UserInformationBroadcaster")]
    public class GP_UserInformationBroadcaster : GP_EventBroadcaster<UserInformation>
    {
        
    }
}
