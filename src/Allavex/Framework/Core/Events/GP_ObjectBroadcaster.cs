using UnityEngine;

namespace Allavex.Framework.Core.Events
{
    /// <summary>
    /// Object 이벤트 브로드캐스트 클래스
    /// </summary>
    [CreateAssetMenu(fileName = "GP_ObjectBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_ObjectBroadcaster")]
    public class GP_ObjectBroadcaster : GP_EventBroadcaster<object>
    {
    }
}
