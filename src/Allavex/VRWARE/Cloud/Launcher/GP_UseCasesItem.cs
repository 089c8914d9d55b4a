/*
 * Shows one use-case card: a pooled UI item that stores a UseCasesData, loads its thumbnail
 * through the GPM cache storage and opens its URL when the button is clicked. Spawn, despawn and
 * Func_Initialize each destroy the sprite and texture left from an earlier use. Spawn and despawn
 * also drop the click handler before Func_Initialize adds a new one and awaits the thumbnail.
 * Func_SetActive hides the card without disabling its GameObject, and pointer enter, exit and
 * cancel switch between the normal and highlight DOTween animations.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Gpm.CacheStorage;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    using Allavex.Framework.Core;

    /// <summary>
    /// 활용방안 아이템 관리 클래스
    /// </summary>
    public class GP_UseCasesItem : MonoBehaviour, GP_IPoolable, IPointerEnterHandler, IPointerExitHandler, ICancelHandler
    {
        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] protected LayoutElement _layoutElement;

        [Header("- Thumbnail")]
        [SerializeField] private RectTransform _thumbnailMask;
        [SerializeField] private Image         _thumbnailImage;

        [Header("- Button")]
        [SerializeField] private Button _useCasesButton;

        [Header("- Highlight")]
        [SerializeField] private DOTweenAnimation[]    _normalTweenAnims;
        [SerializeField] private string                _normalTweenId;

        [SerializeField] private DOTweenAnimation[]    _highlightTweenAnims;
        [SerializeField] private string                _highlightTweenId;

        // 활용방안 데이터
        protected UseCasesData _useCasesData;

        /// <summary>
        /// Cached texture and the sprite made from it, held so they can be destroyed when the item
        /// is reused or destroyed.
        /// </summary>
        protected Texture2D _downloadedTexture;
        protected Sprite    _createdSprite;

        /// <summary>
        /// Per-use click handler; the single listener added in Awake forwards each click to it.
        /// </summary>
        protected Action _onUseCasesLinkEvent;

        private void Awake()
        {
            // Wired once so pooling never adds duplicate listeners; only the delegate changes
            // between uses.
            _useCasesButton.onClick.AddListener(() =>
            {
                _onUseCasesLinkEvent?.Invoke();
            });
        }

        private void OnDestroy()
        {
            // A destroyed Unity object compares equal to null, so this is skipped if spawn or
            // despawn already destroyed them.
            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }

            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }
        }

        /// <summary>
        /// <see cref="UseCases"/> 컨트롤러에서 초기화되는 함수.
        /// </summary>
        /// <param name="useCasesData">활용방안 데이터</param>
        public async UniTask Func_Initialize(UseCasesData useCasesData)
        {
            _useCasesData = useCasesData;

            // Added with +=, so a single handler per use relies on spawn or despawn having set the
            // delegate to null beforehand.
            _onUseCasesLinkEvent += () =>
            {
                Application.OpenURL(_useCasesData.Url);
            };

            // Unlike spawn and despawn, this cleanup runs right before the new thumbnail loads, so
            // the old sprite never stays next to the new one.
            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }

            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }

            await Func_LoadThumbnail();
        }

        public void Func_OnDespawn()
        {
            _onUseCasesLinkEvent = null;

            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }

            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }
        }

        public void Func_OnSpawn()
        {
            _onUseCasesLinkEvent = null;

            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }

            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }
        }

        /// <summary>
        /// 썸네일을 캐시 스토리지를 통해 로드 합니다.
        /// </summary>
        private async UniTask Func_LoadThumbnail()
        {
            // 활용방안 데이터가 없으면 리턴.
            if (_useCasesData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(_useCasesData.Thumbnail))
            {
                return;
            }

            // The wait stops when the card is destroyed because it is tied to
            // destroyCancellationToken.
            await GpmCacheStorage.RequestTexture(_useCasesData.Thumbnail, false, async cachedTexture =>
            {
                // The sprite is replaced only when the request has completed.
                if (cachedTexture.requested)
                {
                    await UniTask.CompletedTask;
                    if (cachedTexture != null)
                    {
                        _downloadedTexture            = cachedTexture.texture;
                        _downloadedTexture.filterMode = FilterMode.Bilinear;
                        _downloadedTexture.wrapMode   = TextureWrapMode.Clamp;

                        // The full texture becomes a sprite pivoted at its center at 100 pixels
                        // per unit; for a 512x256 image that is rect (0,0,512,256) and 5.12 by
                        // 2.56 units.
                        _createdSprite = Sprite.Create(_downloadedTexture, new Rect(0, 0, _downloadedTexture.width, _downloadedTexture.height), Vector2.one * 0.5f, 100f, 1, SpriteMeshType.FullRect);

                        _thumbnailImage.sprite = _createdSprite;
                    }
                }
            }).ToUniTask()
              .AttachExternalCancellation(destroyCancellationToken);
        }

        /// <summary>
        /// Makes the card invisible, unclickable and skipped by layout, so the remaining cards
        /// close up, without deactivating the GameObject.
        /// </summary>
        public void Func_SetActive(bool active)
        {
            _canvasGroup.alpha = active
                                     ? 1f
                                     : 0f;

            _canvasGroup.blocksRaycasts = active;

            _layoutElement.ignoreLayout = !active;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Normal tweens pause in place, and highlight tweens with _highlightTweenId replay
            // from the start.
            foreach (var tweenAnim in _normalTweenAnims)
            {
                tweenAnim.DOPause();
            }

            foreach (var tweenAnim in _highlightTweenAnims)
            {
                tweenAnim.DORestartById(_highlightTweenId);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            foreach (var tweenAnim in _highlightTweenAnims)
            {
                tweenAnim.DOPause();
            }

            foreach (var tweenAnim in _normalTweenAnims)
            {
                tweenAnim.DORestartById(_normalTweenId);
            }
        }

        /// <summary>
        /// Cancel input goes back to the normal animations exactly as pointer exit does.
        /// </summary>
        public void OnCancel(BaseEventData eventData)
        {
            foreach (var tweenAnim in _highlightTweenAnims)
            {
                tweenAnim.DOPause();
            }

            foreach (var tweenAnim in _normalTweenAnims)
            {
                tweenAnim.DORestartById(_normalTweenId);
            }
        }
    }
}
