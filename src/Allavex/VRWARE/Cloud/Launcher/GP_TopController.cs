/*
 * When the serialized flag is set, hides the top view in Awake by calling its hide method with 0.
 * The header links this flag to license verification at startup.
 */
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_TopController : MonoBehaviour
    {
        [SerializeField]
        private GP_TopView _view;

        [Header("- 라이선스 검증을 위해 시작 시 View 숨기기")]
        [SerializeField]
        private bool _onAwakeHideViewForLicenseVerify;

        private void Awake()
        {
            if (_onAwakeHideViewForLicenseVerify)
            {
                _view.Func_HideView(0);
            }
        }
    }
}
