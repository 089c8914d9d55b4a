using UnityEngine;

namespace Allavex.Framework.Core.Events
{
    /// <summary>
    /// Float 데이터 이벤트 브로드캐스트 클래스
    /// </summary>
    [CreateAssetMenu(fileName = "GP_FloatBroadcaster", menuName = "Allavex/ScriptableObject/Broadcast/GP_FloatBroadcaster")]
    public class GP_FloatBroadcaster : GP_EventBroadcaster<float>
    {
    }
}
