/*
 * Creatable ScriptableObject event channel whose payload is an AppInfoResponse; all dispatch comes
 * from the generic GP_EventBroadcaster base, and it adds no members.
 */
using Allavex.Framework.Core.Events;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;

namespace Allavex.VRWARE.Cloud
{
    [CreateAssetMenu(fileName = "GP_AppInfoResponseEvent", menuName = "Allavex/ScriptableObject/VRWARE Cloud/GP_AppInfoResponseEvent")]
    public class GP_AppInfoResponseEvent : GP_EventBroadcaster<AppInfoResponse>
    {
    }
}
