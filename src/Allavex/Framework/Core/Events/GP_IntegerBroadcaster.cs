using UnityEngine;

namespace Allavex.Framework.Core.Events
{
    /// <summary>
    /// Integer 이벤트 브로드캐스트 클래스
    /// </summary>
    [CreateAssetMenu(fileName = "GP_IntegerBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_IntegerBroadcaster")]
    public class GP_IntegerBroadcaster : GP_EventBroadcaster<int>
    {
    }
}
