using UnityEngine;

namespace Allavex.Framework.Core.Events
{
    /// <summary>
    /// UnityObject 이벤트 브로드캐스트 클래스
    /// </summary>
    [CreateAssetMenu(fileName = "GP_UnityObjectBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_UnityObjectBroadcaster")]
    public class GP_UnityObjectBroadcaster : GP_EventBroadcaster<UnityEngine.Object>
    {
    }
}
