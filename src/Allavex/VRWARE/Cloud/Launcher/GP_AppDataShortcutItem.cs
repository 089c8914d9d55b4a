/*
 * Drives one launcher tile for an app. Func_Initialize stores the AppData and callbacks, hides
 * every action button and the icon, shows the name and waits for the icon download.
 * Func_UpdateAppState later reveals at most one action button. Install, update and launch clicks
 * go to the shared state callback with the app's Id, while the open-web button calls
 * OnOpenWebEvent. The tile is pooled: Func_OnSpawn and Func_OnDespawn clear the callbacks and add
 * or remove the texture packer's atlas handler, so Func_Initialize must follow each spawn. Pointer
 * hover plays DOTween highlight or unhighlight animations.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Allavex.Framework.Core;
using Gpm.CacheStorage;
using System;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppDataShortcutItem : GP_AppDataBaseItem
    {
        [Header("- UI")][SerializeField] private RectTransform _itemRect;
        [SerializeField] private CanvasGroup _itemGroup;
        [SerializeField] private Image _appIconImage;
        
        [Header("- Text")]
        [SerializeField] private TMP_Text _appNameText;
        
        [Header("- Button")]
        [SerializeField] private Button _installButton;
        [SerializeField] private Button _updateButton;
        [SerializeField] private Button _launchButton;
        [SerializeField] private Button _openWebButton;

        [Header("- ETC")]
        [SerializeField] private GameObject _comingSoonUI;

        [Header("- Highlight")]
        [SerializeField] private DOTweenAnimation[] highlightsAnim;
        [SerializeField] private DOTweenAnimation[] unhighlightsAnim;
        /// <summary>
        /// DOTween animation id restarted on every highlightsAnim entry when the pointer enters;
        /// unhighlightId plays the same role for unhighlightsAnim on exit.
        /// </summary>
        [SerializeField] private string highlightId;
        [SerializeField] private string unhighlightId;
        
        /// <summary>
        /// Receives the WebGL detail's WebContentUrl and this tile's AppData when the open-web
        /// button is clicked; both pooling hooks reset it to null, so subscribe after spawning.
        /// </summary>
        public Action<string, AppData> OnOpenWebEvent;
        
        private void Awake()
        {
            // Wired once for the component's life. The lambdas read _appData and _onAppStateEvent
            // at click time, so they target the data from the latest Func_Initialize. The launch
            // button reports AppState.Latest, the state in which it is shown.
            _installButton.onClick.AddListener(() => { _onAppStateEvent.Invoke(_appData.Id, AppState.Install); });
            _updateButton.onClick.AddListener(() => { _onAppStateEvent.Invoke(_appData.Id, AppState.Update); });
            _launchButton.onClick.AddListener(() => { _onAppStateEvent.Invoke(_appData.Id, AppState.Latest); });
        }

        public override async UniTask Func_Initialize(AppData appData, OnAppStateEvent onAppStateEvent, OnAppProgressEvent onAppProgressEvent, Action<string> onDeleteAppEvent)
        {
            // appData must not be null: its Name is read below before any null check.
            _appData               = appData;
            _onAppStateEvent       = onAppStateEvent;
            _onAppProgressEvent    = onAppProgressEvent;
            _onDeleteAppEvent      = onDeleteAppEvent;

            // Every button stays hidden until Func_UpdateAppState runs, and the icon stays hidden
            // until a texture arrives.
            _installButton.gameObject.SetActive(false);
            _updateButton.gameObject.SetActive(false);
            _launchButton.gameObject.SetActive(false);
            _openWebButton.gameObject.SetActive(false);
            _appIconImage.gameObject.SetActive(false);
            
            _appNameText.text = _appData.Name;
            
            // Completes when the icon request finishes, or throws OperationCanceledException if
            // the tile is destroyed first.
            await Func_UpdateAppIcon();
        }

        public override void Func_OnDespawn()
        {
            _onAppStateEvent      = null;
            _onAppProgressEvent   = null;
            _onDeleteAppEvent     = null;
            _appNameText.text = null;
            OnOpenWebEvent = null;
            
            // Must balance the += in Func_OnSpawn; a second spawn without a despawn would
            // subscribe the handler twice, so it would run twice per event.
            _texturePacker.OnAtlasExpanded -= Func_OnAtlasExpanded;
        }

        public override void Func_OnSpawn()
        {
            _onAppStateEvent      = null;
            _onAppProgressEvent   = null;
            _onDeleteAppEvent     = null;
            _appNameText.text = null;
            OnOpenWebEvent = null;
            
            _texturePacker.OnAtlasExpanded += Func_OnAtlasExpanded;
        }

        /// <summary>
        /// Re-reads this app's sprite from the packer by Id each time the packer raises
        /// OnAtlasExpanded, replacing the sprite assigned when the icon was first packed.
        /// </summary>
        private void Func_OnAtlasExpanded()
        {
            _appIconImage.sprite = _texturePacker.Func_GetSprite(_appData.Id);
        }

        /// <summary>
        /// A null AppData or an empty IconUrl returns at once and leaves the icon hidden.
        /// </summary>
        private async UniTask Func_UpdateAppIcon()
        {
            if (_appData == null)
                return;
            if(_appData != null && string.IsNullOrEmpty(_appData.IconUrl))
                return;
            
            // 웹 리소스에서 아이콘 이미지 다운로드
            await GpmCacheStorage.RequestTexture(_appData.IconUrl, false,
                    (async cachedTexture =>
                    {
                        // Acts only when the cache hands back null or an entry flagged requested;
                        // any other callback is ignored.
                        if (cachedTexture == null || cachedTexture.requested)
                        {
                            await UniTask.CompletedTask;

                            if (cachedTexture != null)
                            {
                                // The texture is packed under the app Id and destroyed straight
                                // after, so the Image shows the sprite returned by
                                // Func_GetOrAddTexture.
                                _appIconImage.sprite = _texturePacker.Func_GetOrAddTexture(_appData.Id, cachedTexture.texture);
                                _appIconImage.gameObject.SetActive(true);
                                cachedTexture.DestroyTexture();
                            }
                            else
                            {
                                // A null result keeps the icon hidden.
                                _appIconImage.gameObject.SetActive(false);
                            }
                        }
                    }))
                .ToUniTask()
                .AttachExternalCancellation(destroyCancellationToken);
        }

        /// <summary>
        /// Hides all four buttons before the two passes. The second pass can show open-web only
        /// when the first had no current-platform detail, so at most one button ends up visible.
        /// </summary>
        public override void Func_UpdateAppState()
        {
            if(_appData == null)
                return;
            
            _installButton.gameObject.SetActive(false);
            _updateButton.gameObject.SetActive(false);
            _launchButton.gameObject.SetActive(false);
            _openWebButton.gameObject.SetActive(false);
            
            Func_UpdateEqualPlatformAppState();
            Func_UpdateOtherPlatformAppState();
        }

        private void Func_UpdateEqualPlatformAppState()
        {
            if(_appData.CurrentPlatformDetailData == null)
                return;
            
            // Install, Update and Latest each show their own button; any other state leaves all
            // three hidden.
            switch (_appData.CurrentPlatformDetailData.LocalAppState)
            {
                case AppState.Install :
                    _installButton.gameObject.SetActive(true);
                    break;

                case AppState.Update :
                    _updateButton.gameObject.SetActive(true);
                    break;

                case AppState.Latest :
                    _launchButton.gameObject.SetActive(true);
                    break;
            }
        }

        private void Func_UpdateOtherPlatformAppState()
        {
            // A detail for the running platform already yields a main button, which blocks the web
            // fallback below.
            var hasMainButton = _appData.CurrentPlatformDetailData != null;
            
            RuntimePlatform[] cloudPlatforms = new RuntimePlatform[]
            {
                RuntimePlatform.WebGLPlayer,
                RuntimePlatform.Android,
                RuntimePlatform.IPhonePlayer,
                RuntimePlatform.OSXPlayer
            };

            // Example: there is no detail for the running platform, but there are details for
            // WebGL and Android. hasMainButton starts false, the WebGL pass wires and shows
            // open-web, and the Android pass finds its detail but changes nothing.
            for (int i = 0; i < cloudPlatforms.Length; i++)
            {
                var platform = cloudPlatforms[i];

                // PlatformDetails must be non-null; Find returns the first detail whose Platform
                // matches, or null.
                var foundDetail =
                    _appData.PlatformDetails.Find(detail => detail.Platform == platform);

                if (foundDetail != null)
                {
                    if (foundDetail.Platform == RuntimePlatform.WebGLPlayer)
                    {
                        if (hasMainButton == false)
                        {
                            // Clearing first keeps repeated Func_UpdateAppState calls from
                            // stacking listeners. The new lambda captures this call's detail, so a
                            // click opens its WebContentUrl.
                            _openWebButton.onClick.RemoveAllListeners();
                            _openWebButton.onClick.AddListener(() =>
                            {
                                OnOpenWebEvent?.Invoke(foundDetail.WebContentUrl, _appData);
                            });
                            
                            hasMainButton = true;

                            _openWebButton.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses the exit animations before restarting the highlight ones by id, so an unfinished
        /// exit animation doesn't keep running alongside them. OnPointerExit mirrors this.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            foreach (var item in unhighlightsAnim)
                item.DOPause();
            foreach (var item in highlightsAnim)
                item.DORestartById(highlightId);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            foreach (var item in highlightsAnim)
                item.DOPause();
            foreach (var item in unhighlightsAnim)
                item.DORestartById(unhighlightId);
        }
    }
}
