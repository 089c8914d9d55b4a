/*
 * Sets a CanvasScaler's scale factor from the screen DPI relative to a platform baseline, times an
 * optional multiplier. It recalculates at Start, whenever its RectTransform size changes, and at a
 * fixed interval from OnLateUpdate, which is driven by GP_UniUpdater between OnEnable and
 * OnDisable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Allavex.Framework.TaskWrappers;

// ReSharper disable once CheckNamespace
namespace Allavex.Framework.Core.UI
{
    public class GP_ScaleFactor : MonoBehaviour, GP_IUniUpdate
    {
        private static GP_ScaleFactor instance;

        [SerializeField] private CanvasScaler canvasScaler;

        [Header("일정 시간마다 체크 ( Editor와 WebGL이 아닌 경우에 적용 )")]
        [SerializeField] private float frameCheckDelayTime;
        private float currentFrameCheckDelayTime;

        public delegate float MultiplyScaleFactorHandler();
        public MultiplyScaleFactorHandler OnMultiplyScaleFactorHandler;

        // 생성
        private void Awake()
        {
            // Each new instance overwrites the static field, so it holds the most recently
            // awakened one.
            instance = this;
        }

        // 시작
        private void Start()
        {
            Func_UpdateStandaloneAndMobileScaleFactor();
        }

        // 파괴
        private void OnDestroy() { }

        // 활성화
        private void OnEnable()
        {
            GP_UniUpdater.AddUpdateTarget(this);
        }

        // 비활성화
        private void OnDisable()
        {
            GP_UniUpdater.RemoveUpdateTarget(this);
        }

        // 물리엔진 / 원래 FixedUpdate
        public void OnFixedUpdate() { }

        // 그래픽 이펙트 / 원래 OnLateUpdate
        public void OnLateUpdate()
        {
            // Time accumulates until it reaches the interval, which is then subtracted so the
            // remainder carries over; e.g. with 1 s at 60 fps the factor is refreshed about once
            // per second. A zero interval refreshes every frame.
            if (frameCheckDelayTime <= currentFrameCheckDelayTime)
            {
                currentFrameCheckDelayTime -= frameCheckDelayTime;
                Func_UpdateStandaloneAndMobileScaleFactor();
            }
            else
            {
                currentFrameCheckDelayTime += Time.deltaTime;
            }
        }

        // 게임로직 / 원래 Update
        public void OnUpdate() { }

        /// <summary>
        /// Standalone과 Mobile의 Scale Factor를 설정하는 메서드
        /// </summary>
        private void Func_UpdateStandaloneAndMobileScaleFactor()
        {
            float scaleFactor = 0;

            switch (GP_Utility.Platform(withoutEditor: false))
            {
                case RuntimePlatform.WindowsPlayer:
                    // E.g. 144 dpi on Windows gives 1.5; 480 dpi on Android gives 3 against the
                    // 160 baseline.
                    scaleFactor = Screen.dpi / GP_ScreenDensityMonitor.WindowsDefaultDPI;
                    break;
                case RuntimePlatform.Android:
                    scaleFactor = Screen.dpi / 160f;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    scaleFactor = 1f;
                    break;
                default:
                    scaleFactor = 1f;
                    break;
            }

            // 추가적인 Scale을 배율 조정해야할 때 호출됨
            if (OnMultiplyScaleFactorHandler != null)
            {
                // With several handlers subscribed, only the last one's return value is used, as
                // with any multicast delegate.
                scaleFactor *= OnMultiplyScaleFactorHandler();
            }

            canvasScaler.scaleFactor = scaleFactor;
        }

        private void OnRectTransformDimensionsChange()
        {
            Func_UpdateStandaloneAndMobileScaleFactor();
        }
    }
}
