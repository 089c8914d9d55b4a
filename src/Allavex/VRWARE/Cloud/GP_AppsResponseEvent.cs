/*
 * Creatable ScriptableObject event channel carrying an APIResponse that wraps an AppData array;
 * the generic broadcaster base supplies all behavior.
 */
using Allavex.Framework.Core.Events;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;

namespace Allavex.VRWARE.Cloud
{
    [CreateAssetMenu(fileName = "GP_AppsResponseEvent", menuName = "Allavex/ScriptableObject/VRWARE Cloud/GP_AppsResponseEvent")]
    public class GP_AppsResponseEvent : GP_EventBroadcaster<APIResponse<AppData[]>>
    {
        
    }
}
