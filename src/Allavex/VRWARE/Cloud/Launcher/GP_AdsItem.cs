/*
 * Shows a paged ad banner. Func_Initialize keeps the AdsData entries whose Group equals _adGroup,
 * creates one pooled page toggle per entry when there is more than one, and loads the current
 * entry's thumbnail through GpmCacheStorage. Pages change by toggle, by horizontal swipe or by a
 * timer in OnUpdate, and each of these ends in Func_UpdateThumbnail, which fades out, swaps the
 * texture and sprite, then fades back in. While a change runs, _isLoadAds is false and the item is
 * out of GP_UniUpdater, so swipes and auto paging are ignored. Clicking opens the current ad's
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Allavex.Framework.Core;
using Allavex.Framework.TaskWrappers;
using Gpm.CacheStorage;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    /// <summary>
    /// Its GP_IPoolable spawn and despawn hooks both reset paging and free the thumbnail and
    /// toggles. Its GP_IUniUpdate OnUpdate drives auto paging only while the item is registered
    /// with GP_UniUpdater.
    /// </summary>
    public class GP_AdsItem : MonoBehaviour, GP_IPoolable, IPointerEnterHandler, IPointerExitHandler, ICancelHandler, GP_IUniUpdate
    {
        public string AdGroup => _adGroup;
        
        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] protected LayoutElement _layoutElement;

        /// <summary>
        /// Only AdsData entries whose Group equals this string exactly are shown.
        /// </summary>
        [Header("- Ads")]
        [SerializeField] private string _adGroup;
        
        [Header("- Thumbnail")] 
        [SerializeField] private RectTransform _thumbnailMask;
        [SerializeField] private Image _thumbnailImage;
        
        [Header("- Button")]
        [SerializeField] private Button _adButton;

        [Header("- Ads Page Toggle")] 
        [SerializeField] private RectTransform _adPageToggleParent;
        [SerializeField] private ToggleGroup _adPageToggleGroup;
        [SerializeField] private CanvasGroup _adPageToggleCanvasGroup;
        [SerializeField] private Toggle _adPageTogglePrefab;

        [Header("- Ads Page Auto Change")]
        [SerializeField] private bool _autoPageChange;
        /// <summary>
        /// Seconds between automatic page changes, measured with Time.realtimeSinceStartup, so the
        /// delay still runs when Time.timeScale is zero.
        /// </summary>
        [SerializeField] private float _autoPageDelay;

        [Header("- Highlight")]
        [SerializeField] private DOTweenAnimation[] _normalTweenAnims;
        [SerializeField] private string _normalTweenId;
        [SerializeField] private DOTweenAnimation[] _highlightTweenAnims;
        [SerializeField] private string _highlightTweenId;

        /// <summary>
        /// Ads of this item's group. Each entry's index matches the index of its page toggle in
        /// _createdAdPageToggleList.
        /// </summary>
        protected AdsData[] _adsDatas;
        protected int _currentIndex = 0;
        /// <summary>
        /// Texture and sprite for the current thumbnail. They are destroyed before each reload, on
        /// spawn, on despawn and on destroy.
        /// </summary>
        protected Texture2D _downloadedTexture;
        protected Sprite _createdSprite;
        protected Action _onAdsUrlEvent;
        protected Action _onSwipeLeft;
        protected Action _onSwipeRight;
        protected EventTrigger _eventTrigger;
        /// <summary>
        /// False until a thumbnail update finishes. Func_LoadNextAd and Func_LoadPrevAd return
        /// early while it is false.
        /// </summary>
        protected bool _isLoadAds;
        protected float _currentAutoPageDelay = 0f;
        /// <summary>
        /// Realtime of the last page change or pointer enter/exit. OnUpdate advances a page once
        /// _autoPageDelay seconds have passed since this value.
        /// </summary>
        protected float _lastPageChangedRealTime;

        protected List<Toggle> _createdAdPageToggleList = new ();

        /// <summary>
        /// The button invokes _onAdsUrlEvent, which stays null until Func_Initialize, so clicks
        /// before then do nothing. The EventTrigger is added only once and routes drag end to the
        /// swipe handler.
        /// </summary>
        private void Awake()
        {
            _adButton.onClick.AddListener(() =>
            {
                _onAdsUrlEvent?.Invoke();
            });


            if (_eventTrigger == null)
            {
                _eventTrigger = gameObject.AddComponent<EventTrigger>();
                
                var beginDrag = new EventTrigger.Entry();
                beginDrag.eventID = EventTriggerType.BeginDrag;
                beginDrag.callback.AddListener(Func_OnBeginDrag);
                _eventTrigger.triggers.Add(beginDrag);
                
                var endDrag = new EventTrigger.Entry();
                endDrag.eventID = EventTriggerType.EndDrag;
                endDrag.callback.AddListener(Func_OnEndDrag);
                _eventTrigger.triggers.Add(endDrag);
            }
        }

        /// <summary>
        /// Leaves the updater so OnUpdate is not called on a destroyed object, then destroys the
        /// texture and sprite this item holds.
        /// </summary>
        private void OnDestroy()
        {
            GP_UniUpdater.RemoveUpdateTarget(this);
            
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
        /// Can run again on the same item: the previous toggles go back to the pool and paging
        /// restarts at the first ad. Example: three ads of this group create three toggles and join
        /// the updater; one ad creates no toggle and does not join.
        /// </summary>
        public async UniTask Func_Initialize(AdsData[] adsDatas)
        {
            for (var i = 0; i < _createdAdPageToggleList.Count; i++)
            {
                _createdAdPageToggleList[i].onValueChanged.RemoveAllListeners();
                GP_MonoSingleton<GP_PoolManager>.Instance.Func_Release(_createdAdPageToggleList[i]);
            }
            _createdAdPageToggleList.Clear();
            _currentIndex = 0;
            
            // ToArray never returns null, so only the Length check matters. When nothing matches,
            // the previous _adsDatas is kept.
            var groupAdsDatas = adsDatas.Where(data => data.Group == _adGroup).ToArray();
            if (groupAdsDatas != null && groupAdsDatas.Length > 0)
            {
                _adsDatas = groupAdsDatas;
            }
            
            // Reads _currentIndex at click time, so the URL always matches the page being shown.
            _onAdsUrlEvent = () =>
            {
                Application.OpenURL(_adsDatas[_currentIndex].Url);
            };
            
            // A right swipe goes to the previous ad and a left swipe to the next one.
            _onSwipeLeft = Func_LoadNextAd;
            _onSwipeRight = Func_LoadPrevAd;
            
            // Ad Page Toggle Init
            if (_adsDatas.Length > 1)
            {
                for (int i = 0; i < _adsDatas.Length; i++)
                {
                    // The for variable is shared across iterations, so each listener needs this
                    // copy to keep its own index.
                    var index = i;
                    var createdToggle = GP_MonoSingleton<GP_PoolManager>.Instance.Func_Get(_adPageTogglePrefab, _adPageToggleParent);
                    createdToggle.transform.SetAsLastSibling();
                    // Reacts only to a toggle turning on. Func_UpdateThumbnail sets toggles with
                    // SetIsOnWithoutNotify, so it never calls back into this listener.
                    createdToggle.onValueChanged.AddListener(isOn =>
                    {
                        if (isOn)
                        {
                            _currentIndex = index;
                            Func_UpdateThumbnail();
                        }
                    });
                    _createdAdPageToggleList.Add(createdToggle);
                }

                _currentAutoPageDelay = 0;
                GP_UniUpdater.AddUpdateTarget(this);
            }
            
            // Starts the auto-page timer now. Func_UpdateThumbnail resets it again after the first
            // load.
            _lastPageChangedRealTime = Time.realtimeSinceStartup;
            await Func_UpdateThumbnail();
        }

        /// <summary>
        /// Returns the item to a blank state so a reused item carries no texture, sprite or toggles
        /// from its last use.
        /// </summary>
        public void Func_OnDespawn()
        {
            _currentIndex = 0;
            
            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }
            
            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }

            for (var i = 0; i < _createdAdPageToggleList.Count; i++)
            {
                _createdAdPageToggleList[i].onValueChanged.RemoveAllListeners();
                _createdAdPageToggleList[i].gameObject.SetActive(false);
                GP_MonoSingleton<GP_PoolManager>.Instance.Func_Release(_createdAdPageToggleList[i]);
            }
            _createdAdPageToggleList.Clear();
        }

        /// <summary>
        /// Repeats the despawn cleanup when the item is taken into use, in case anything survived
        /// from before.
        /// </summary>
        public void Func_OnSpawn()
        {
            _currentIndex = 0;
            
            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }
            
            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }
            
            for (var i = 0; i < _createdAdPageToggleList.Count; i++)
            {
                _createdAdPageToggleList[i].onValueChanged.RemoveAllListeners();
                _createdAdPageToggleList[i].gameObject.SetActive(false);
                GP_MonoSingleton<GP_PoolManager>.Instance.Func_Release(_createdAdPageToggleList[i]);
            }
            _createdAdPageToggleList.Clear();
        }

        /// <summary>
        /// Returns without loading when the current entry is null or has no thumbnail URL. The old
        /// sprite was already destroyed by then, so no new image appears.
        /// </summary>
        async UniTask Func_LoadThumbnail()
        {
            if (_adsDatas[_currentIndex] == null) return;
            if (string.IsNullOrEmpty(_adsDatas[_currentIndex].Thumbnail)) return;
            
            // The await is tied to destroyCancellationToken, so destroying the item cancels the
            // wait.
            await GpmCacheStorage.RequestTexture(_adsDatas[_currentIndex].Thumbnail, false, async cachedTexture =>
            {
                // Callbacks whose requested flag is false change nothing.
                if (cachedTexture.requested == false)
                {
                    return;
                }

                await UniTask.CompletedTask;
                
                if (cachedTexture != null)
                {
                    _downloadedTexture = cachedTexture.texture;
                    // Clamp keeps edge pixels from repeating across the opposite border when the
                    // image is sampled at its edges.
                    _downloadedTexture.filterMode = FilterMode.Bilinear;
                    _downloadedTexture.wrapMode = TextureWrapMode.Clamp;
                    // The sprite covers the whole texture, with a centred pivot and 100 pixels per
                    // unit. For example, a 512x256 texture gives Rect(0, 0, 512, 256).
                    _createdSprite = Sprite.Create(_downloadedTexture, new Rect(0, 0, _downloadedTexture.width, _downloadedTexture.height), Vector2.one * 0.5f, 100f, 1u, SpriteMeshType.Tight);
                    _thumbnailImage.sprite = _createdSprite;
                }
            }).ToUniTask(PlayerLoopTiming.Update).AttachExternalCancellation(destroyCancellationToken);
        }
        
        public void OnCancel(BaseEventData eventData)
        {
        }

        /// <summary>
        /// With more than one ad, hovering pauses auto paging by leaving the updater.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_adsDatas != null && _adsDatas.Length > 1)
            {
                GP_UniUpdater.RemoveUpdateTarget(this);
                _currentAutoPageDelay = 0;
                _lastPageChangedRealTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Resumes auto paging and resets the timer, so the next automatic change comes a full
        /// _autoPageDelay after the pointer leaves.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_adsDatas != null && _adsDatas.Length > 1)
            {
                GP_UniUpdater.AddUpdateTarget(this);
                _currentAutoPageDelay = 0;
                _lastPageChangedRealTime = Time.realtimeSinceStartup;
            }
        }
        
        public void Func_OnBeginDrag(BaseEventData baseEventData)
        {
            
        }
        
        public void Func_OnEndDrag (BaseEventData baseEventData)
        {
            // For a direction (x, y, 0), the cross product with up is (0, 0, x) and the dot
            // product with up is y. A drag counts only when |y| < 0.7071, that is, within 45
            // degrees of horizontal. Example: a drag from (0,0) to (100,50) normalizes to about
            // (0.89, 0.45), so z is positive, 0.45 passes and it is a right swipe. A drag to
            // (30,100) gives y of about 0.96 and is ignored.
            PointerEventData eventData = baseEventData as PointerEventData;
            // 마우스 이동 방향
            Vector2 direction = (eventData.position - eventData.pressPosition).normalized;
            
            // 좌우 구분. 이동 방향이랑 월드의 위쪽 방향을 이용해서 cross를 구하면 z 방향이 음수 아니면 양수로 나온다.
            // 반대로 월드의 아래쪽 방향을 해도 상관없다.
            if (Vector3.Cross(direction, Vector3.up).z > 0)
            {
                // 같은 방향 정도 확인(마우스 커서 이동 방향)
                float dot = Vector3.Dot(direction, Vector3.up);
    
                // 내적값이 -1에 가까울수록 반대방향이다.
                // 멀수록 상하로의 이동이다.
                // 반대방향정도의 한계치를 정해서 스와이프 감도 설정 가능.
                if (dot < 0.7071f && dot > -0.7071f)
                {
                    _onSwipeRight?.Invoke();
                }
            }
            else
            {
                // 같은 방향 정도 확인(마우스 커서 이동 방향)
                float dot = Vector3.Dot(direction, Vector3.up);
    
                // 내적값이 -1에 가까울수록 반대방향이다.
                // 멀수록 상하로의 이동이다.
                // 반대방향정도의 한계치를 정해서 스와이프 감도 설정 가능.
                if (dot < 0.7071f && dot > -0.7071f)
                {
                    _onSwipeLeft?.Invoke();
                }
            }
        }

        /// <summary>
        /// Wraps from the last ad to the first. With three ads, index 2 becomes 3, which is above
        /// 2, so it resets to 0. The update is not awaited, so this returns while the fade runs.
        /// </summary>
        private void Func_LoadNextAd()
        {
            if (!_isLoadAds || _adsDatas.Length <= 1)
                return;
            
            _currentIndex++;
            if (_currentIndex > _adsDatas.Length - 1)
            {
                _currentIndex = 0;
            }
            
            Func_UpdateThumbnail();
        }

        /// <summary>
        /// Wraps from the first ad to the last. With three ads, index 0 becomes -1 and is set to 2.
        /// </summary>
        private void Func_LoadPrevAd()
        {
            if (!_isLoadAds || _adsDatas.Length <= 1)
                return;
            
            _currentIndex--;
            if (_currentIndex < 0)
            {
                _currentIndex = _adsDatas.Length - 1;
            }
            
            Func_UpdateThumbnail();
        }

        private async UniTask Func_UpdateThumbnail()
        {
            // Leaves the updater so OnUpdate cannot start another page change during the fade and
            // load.
            GP_UniUpdater.RemoveUpdateTarget(this);
            
            _isLoadAds = false;
            // Blocks toggle clicks until the new thumbnail is in place.
            _adPageToggleCanvasGroup.blocksRaycasts = false;
            // Toggles exist only when there is more than one ad, so this bounds check skips the
            // highlight for a single ad.
            if (_createdAdPageToggleList.Count - 1 >= _currentIndex)
            {
                _createdAdPageToggleList[_currentIndex].SetIsOnWithoutNotify(true);
            }
            _thumbnailImage.CrossFadeAlpha(0f, 0.25f, true);
            // Waits as long as the 0.25 s fade-out, so the old sprite is destroyed only after it
            // is invisible.
            await UniTask.Delay(250, false, PlayerLoopTiming.Update);

            if (_createdSprite != null)
            {
                Destroy(_createdSprite);
            }
            
            if (_downloadedTexture != null)
            {
                Destroy(_downloadedTexture);
            }

            await Func_LoadThumbnail();
            _thumbnailImage.CrossFadeAlpha(1f, 0.25f, true);
            _adPageToggleCanvasGroup.blocksRaycasts = true;
            _lastPageChangedRealTime = Time.realtimeSinceStartup;
            _isLoadAds = true;
            
            // Rejoins the updater only when there are several ads, the same rule Func_Initialize
            // uses.
            if (_adsDatas.Length > 1)
            {
                GP_UniUpdater.AddUpdateTarget(this);
            }
        }
        
        public void OnUpdate()
        {
            // Example: with _autoPageDelay 5 and the last change at 10.0, the page advances on the
            // first frame after realtime 15.0. The time is reset first, so the next attempt waits
            // a full delay even if Func_LoadNextAd returns early.
            if (_autoPageChange && _lastPageChangedRealTime + _autoPageDelay < Time.realtimeSinceStartup)
            {
                _lastPageChangedRealTime = Time.realtimeSinceStartup;
                Func_LoadNextAd();
            }
        }

        public void OnFixedUpdate()
        {

        }

        public void OnLateUpdate()
        {

        }
    }
}
