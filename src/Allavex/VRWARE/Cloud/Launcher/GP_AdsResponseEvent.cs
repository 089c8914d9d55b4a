/*
 * Creatable ScriptableObject event channel carrying an APIResponse that wraps an AdsData array;
 * all dispatch is inherited from the broadcaster base.
 */
using Allavex.Framework.Core.Events;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    [CreateAssetMenu(fileName = "GP_AdsResponseEvent", menuName = "Allavex/ScriptableObject/VRWARE Cloud/GP_AdsResponseEvent")]
    public class GP_AdsResponseEvent : GP_EventBroadcaster<APIResponse<AdsData[]>>
    {
        
    }
}
