using UnityEngine;

namespace Allavex.Framework.Core.Events
{
    /// <summary>
    /// String 이벤트 브로드캐스트 클래스
    /// </summary>
    [CreateAssetMenu(fileName = "GP_StringBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_StringBroadcaster")]
    public class GP_StringBroadcaster : GP_EventBroadcaster<string>
    {
    }
}
