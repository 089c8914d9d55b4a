using UnityEngine;

namespace Allavex.Framework.ThemeSystem
{
    // 테마 관리 컴포넌트 (GP_SideController에서 참조)
    public class GP_ThemeController : MonoBehaviour
    {
    }
}
