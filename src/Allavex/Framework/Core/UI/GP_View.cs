using UnityEngine;
using DG.Tweening;

namespace Allavex.Framework.Core.UI
{
    /// <summary>
    /// Base for views shown and hidden by fading viewRootCanvasGroup. Subclasses set up in
    /// Func_InitializeView, which runs at most once.
    /// </summary>
    public abstract class GP_View : MonoBehaviour
    {
        [SerializeField] protected GameObject viewRoot;
        [SerializeField] protected CanvasGroup viewRootCanvasGroup;

        protected Sequence fadeSeq;

        private bool initialized;

        public abstract void Func_InitializeView();

        protected void Awake()
        {
            if (!initialized)
            {
                Func_InitializeView();

                initialized = true;
            }
        }

        protected virtual void OnDestroy()
        {
            // 진행 중인 시퀀스가 있으면 안전하게 종료
            if (fadeSeq != null && fadeSeq.IsPlaying())
            {
                fadeSeq.Kill();
                fadeSeq = null;
            }
        }

        /// <summary>
        /// Fade time scales with the remaining alpha: a tweenTime of 0.5 starting from alpha 0.4
        /// takes 0.3 s. Raycasts stay off until the view is fully shown.
        /// </summary>
        public virtual void Func_ShowView(float _tweenTime)
        {
            // 진행 중인 시퀀스가 있으면 안전하게 종료
            if (fadeSeq != null && fadeSeq.IsPlaying())
            {
                fadeSeq.Kill();
                fadeSeq = null;
            }

            // Activated before the fade so the tween is visible from its first frame.
            viewRoot.SetActive(true);
            viewRootCanvasGroup.interactable = true;

            // 즉시 전환
            if (_tweenTime <= 0f)
            {
                viewRootCanvasGroup.alpha = 1f;
                Func_SetBlocksRaycasts(true);
                return;
            }

            // 남은 알파 비율에 맞춰 페이드 시간 계산
            float fadeDur = _tweenTime * (1f - viewRootCanvasGroup.alpha);

            // fadeSeq 인스턴스 생성
            fadeSeq = DOTween.Sequence();

            // Alpha 값 페이드 애니메이션 추가
            fadeSeq.Append(viewRootCanvasGroup.DOFade(1f, fadeDur));

            // 완전히 나타난 후에만 마우스 입력 활성화
            fadeSeq.OnComplete(() => Func_SetBlocksRaycasts(true));

            // Independent update, so the fade still runs while Time.timeScale is 0.
            fadeSeq.SetUpdate(true);
        }

        public virtual void Func_HideView(float _tweenTime)
        {
            // 초기화되지 않았다면 초기화
            if (!initialized)
            {
                // Hide can run before Awake, for example while the object is inactive, so
                // initialization is also done here.
                Func_InitializeView();

                initialized = true;
            }

            // 진행 중인 시퀀스가 있으면 안전하게 종료
            if (fadeSeq != null && fadeSeq.IsPlaying())
            {
                fadeSeq.Kill();
                fadeSeq = null;
            }

            // Turned off at once so the view stops taking pointer input during the fade-out.
            viewRootCanvasGroup.blocksRaycasts = false;

            // 즉시 전환
            if (_tweenTime <= 0f)
            {
                viewRootCanvasGroup.alpha = 0f;
                viewRoot.SetActive(false);
                viewRootCanvasGroup.interactable = false;
                return;
            }

            // Hide always uses the full time, whatever the starting alpha.
            float fadeDur = _tweenTime;

            // fadeSeq 인스턴스 생성
            fadeSeq = DOTween.Sequence();

            // Alpha 값 페이드 애니메이션 추가
            fadeSeq.Append(viewRootCanvasGroup.DOFade(0f, fadeDur));

            // 페이드 완료 후 비활성화
            fadeSeq.OnComplete(() =>
            {
                viewRoot.SetActive(false);
                viewRootCanvasGroup.interactable = false;
            });

            fadeSeq.SetUpdate(true);
        }

        public virtual void Func_SetBlocksRaycasts(bool _isBlocksRaycasts)
        {
            viewRootCanvasGroup.blocksRaycasts = _isBlocksRaycasts;
        }
    }
}
