/*
 * Watches Screen.dpi at a set interval and, when it changes, broadcasts the new DPI as a ratio to
 * the platform baseline through a GP_FloatBroadcaster. It registers with GP_UniUpdater in Awake,
 * unregisters in OnDestroy, and broadcasts once in Start.
 */
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using Allavex.Framework.TaskWrappers;
using Object = UnityEngine.Object;

namespace Allavex.Framework.Core.UI
{
    public class GP_ScreenDensityMonitor : MonoBehaviour, GP_IUniUpdate
    {
        // Windows/macOS/Linux의 기본 DPI는 96
        public const float WindowsDefaultDPI = 96f;  // Windows only
        
        float _lastDPI;
        [SerializeField] private float _frameCheckDelayTime;
        private float _currentFrameCheckDelayTime;
        
        // 디스플레이 DPI가 변경되었음을 알리는 이벤트
        [SerializeField] private GP_FloatBroadcaster _dpiChangedBroadcaster;
        
        void Awake()
        {
            // 디폴트 DPI 설정
            switch (GP_Utility.Platform())
            {
                // Windows : 96
                case RuntimePlatform.WindowsPlayer:
                    // Other platforms leave the baseline at 0, so their first check stores any
                    // nonzero real DPI and broadcasts 1.
                    _lastDPI = WindowsDefaultDPI;
                    break;
                
                // Android : 160
                case RuntimePlatform.Android:
                    _lastDPI = 160;
                    break;
            }
            GP_UniUpdater.AddUpdateTarget(this);
        }

        void OnDestroy()
        {
            GP_UniUpdater.RemoveUpdateTarget(this);
        }

        private void Start()
        {
            Func_UpdateScale();
        }

        public void OnFixedUpdate()
        {
        }

        /// <summary>
        /// UpdateController에서 호출하는 OnLateUpdate
        /// </summary>
        public void OnLateUpdate()
        {
            if (_frameCheckDelayTime <= _currentFrameCheckDelayTime)
            {
                _currentFrameCheckDelayTime -= _frameCheckDelayTime;
                // E.g. on a 144 dpi Windows screen, Start broadcasts 1 from the 96 default, and
                // the first check then stores 144 and broadcasts 1.5.
                if (!Mathf.Approximately(Screen.dpi, _lastDPI))
                {
                    _lastDPI = Screen.dpi;
                    Func_UpdateScale();
                }
            }
            else
            {
                _currentFrameCheckDelayTime += Time.deltaTime;
            }
        }

        public void OnUpdate()
        {
        }

        // Scale Factor 업데이트
        void Func_UpdateScale()
        {
            float scale = 1f;
            
            // 플랫폼별 발생이벤트 보정
            switch (GP_Utility.Platform())
            {
                // Windows : 96
                case RuntimePlatform.WindowsPlayer:
                    // The ratio uses the stored DPI, not a fresh read; e.g. 192 gives 2. Other
                    // platforms always send 1.
                    scale = _lastDPI / WindowsDefaultDPI;
                    break;
                
                // Android : 160
                case RuntimePlatform.Android:
                    scale = _lastDPI / 160f;
                    break;
            }
            
            _dpiChangedBroadcaster?.Func_Raise(scale);
        }
    }
}
