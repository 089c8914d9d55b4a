/*
 * Shows one related-product card: a pooled UI item that fills its title, description and
 * background color from a RelatedProductData, loads its thumbnail through the GPM cache storage
 * and opens the product URL when its button is clicked. The pool calls Func_OnSpawn or
 * Func_OnDespawn, and both clear the click handler and destroy the sprite and texture of the
 * previous use. Func_Initialize then fills the card and awaits the thumbnail load. Func_SetActive
 * hides the card without disabling its GameObject, and pointer enter, exit and cancel switch
 * between the normal and highlight DOTween animations.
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
    using TMPro;

    /// <summary>
    /// 관련제품 아이템 관리 클래스
    /// </summary>
    public class GP_RelatedProductItem : MonoBehaviour, GP_IPoolable, IPointerEnterHandler, IPointerExitHandler, ICancelHandler
    {
        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] protected LayoutElement _layoutElement;

        [Header("- Thumbnail")]
        [SerializeField] private RectTransform _thumbnailMask;
        [SerializeField] private Image         _thumbnailImage;

        [SerializeField] private Image _thumbnailBackground;

        [Header("- Text")]
        [SerializeField] private TMP_Text _productNameText;
        [SerializeField] private TMP_Text _productDescriptionText;

        [Header("- Button")]
        [SerializeField] private Button _viewProductButton;

        [Header("- Highlight")]
        [SerializeField] private DOTweenAnimation[] _normalTweenAnims;
        [SerializeField] private string             _normalTweenId;

        [SerializeField] private DOTweenAnimation[] _highlightTweenAnims;
        [SerializeField] private string             _highlightTweenId;

        // 관련제품 데이터
        protected RelatedProductData _relatedProductData;

        /// <summary>
        /// Texture handed back by the cache and the sprite built on it, kept so they can be
        /// destroyed on spawn, despawn or destroy.
        /// </summary>
        protected Texture2D _downloadedTexture;
        protected Sprite    _createdSprite;

        /// <summary>
        /// Click handler for the current use; the button listener wired in Awake invokes whatever
        /// this holds at click time.
        /// </summary>
        protected Action _onViewProductEvent;

        private void Awake()
        {
            // Added once in Awake so a reused item never stacks listeners; the per-use behavior
            // lives in _onViewProductEvent instead.
            _viewProductButton.onClick.AddListener(() =>
            {
                _onViewProductEvent?.Invoke();
            });
        }

        private void OnDestroy()
        {
            // Unity's overloaded null check is false for an already destroyed object, so this does
            // nothing after a despawn has destroyed them.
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
        /// <see cref="RelatedProduct"/> 컨트롤러에서 초기화되는 함수.
        /// </summary>
        /// <param name="relatedProductData">관련제품 데이터</param>
        public async UniTask Func_Initialize(RelatedProductData relatedProductData)
        {
            _relatedProductData = relatedProductData;

            _productNameText.text        = _relatedProductData.Title;
            _productDescriptionText.text = _relatedProductData.Description;

            _thumbnailBackground.color = _relatedProductData.ConvertedColorHex;

            // Appended with +=, so there is one handler per use only if Func_OnSpawn or
            // Func_OnDespawn has cleared the delegate first.
            _onViewProductEvent += () =>
            {
                Application.OpenURL(_relatedProductData.Url);
            };

            // Texts and color are set before this await, so the card shows its data while the
            // thumbnail is still loading.
            await Func_LoadThumbnail();
        }

        public void Func_OnDespawn()
        {
            _onViewProductEvent = null;

            // Resets the tint taken from ConvertedColorHex so a reused card doesn't keep the
            // previous product's color.
            _thumbnailBackground.color = Color.white;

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
            _onViewProductEvent = null;

            _thumbnailBackground.color = Color.white;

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
            // 관련제품 데이터가 없으면 리턴.
            if (_relatedProductData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(_relatedProductData.Thumbnail))
            {
                return;
            }

            // The await is bound to destroyCancellationToken, so destroying the card cancels the
            // wait instead of leaving Func_Initialize pending.
            await GpmCacheStorage.RequestTexture(_relatedProductData.Thumbnail, false, async cachedTexture =>
            {
                // Only a completed request is used; otherwise the card keeps whatever sprite it
                // already shows.
                if (cachedTexture.requested)
                {
                    await UniTask.CompletedTask;
                    if (cachedTexture != null)
                    {
                        _downloadedTexture            = cachedTexture.texture;
                        _downloadedTexture.filterMode = FilterMode.Bilinear;
                        _downloadedTexture.wrapMode   = TextureWrapMode.Clamp;

                        // The sprite covers the whole texture with a centered pivot at 100 pixels
                        // per unit; a 256x128 thumbnail gives rect (0,0,256,128) and a sprite 2.56
                        // by 1.28 units in size.
                        _createdSprite = Sprite.Create(_downloadedTexture, new Rect(0, 0, _downloadedTexture.width, _downloadedTexture.height), Vector2.one * 0.5f, 100f, 1, SpriteMeshType.FullRect);

                        _thumbnailImage.sprite = _createdSprite;
                    }
                }
            }).ToUniTask()
              .AttachExternalCancellation(destroyCancellationToken);
        }

        public void Func_SetActive(bool active)
        {
            // Hides the card in place: zero alpha, no raycast hits, and ignored by the layout
            // group so the other cards close the gap, while the GameObject stays active.
            _canvasGroup.alpha = active
                                     ? 1f
                                     : 0f;

            _canvasGroup.blocksRaycasts = active;

            _layoutElement.ignoreLayout = !active;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Normal tweens are paused where they stand, and the highlight tweens restart from the
            // beginning, limited to those with _highlightTweenId.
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
        /// Cancel input restores the normal state the same way as pointer exit.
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
