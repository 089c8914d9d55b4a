/*
 * Runs one launcher card for an app. The card shows the app's name, description, icon or
 * addressable thumbnail animation, and the action button that fits the current platform's local
 * state; when that platform is absent, it falls back to a web or mobile-store button taken from
 * another platform. Awake wires every button once, to lambdas that read _appData and the callbacks
 * only at click time, so Func_Initialize and Func_UpdateAppState just swap data, callbacks and
 * visibility. Func_OnSpawn subscribes to the texture packer's atlas expansion and Func_OnDespawn
 * unsubscribes it and releases the thumbnail instance; both clear every callback and restore the
 * full platform dropdown list.
 */
using System;
using System.Linq;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Gpm.CacheStorage;
using Allavex.Framework.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    /// <summary>
    /// As an IProgress&lt;float&gt;, the card receives download progress through Report, which
    /// drives the progress slider.
    /// </summary>
    public class GP_AppDataCardItem : GP_AppDataBaseItem, IProgress<float>
    {
        [Header("- UI")]
        [SerializeField] private RectTransform _itemRect;
        [SerializeField] private CanvasGroup _itemGroup;
        [SerializeField] private Image _appIconImage;
        [SerializeField] private Image _appIconBack;
        [Header("- Detail")]
        [SerializeField] private Button _detailButton;
        [SerializeField] private TMP_Dropdown _detailPlatformDropdown;
        /// <summary>
        /// Supplies the full platform option list that is copied back into the dropdown before
        /// Func_UpdateAppState filters it.
        /// </summary>
        [SerializeField] private GP_TMPDropdownOptionCache _detailPlatformDropdownOptionCache;
        [Header("- Description")]
        [SerializeField] private Button _descriptionButton;
        [Header("- Text")]
        [SerializeField] private TMP_Text _appNameText;
        [SerializeField] private TMP_Text _appDescriptionText;
        [SerializeField] private TMP_Text _appVersionText;
        [Header("- Button")]
        [SerializeField] private Button _installButton;
        [SerializeField] private Button _updateButton;
        [SerializeField] private Button _launchButton;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private Button _installingButton;
        [SerializeField] private Button _updatingButton;
        [SerializeField] private Button _launchingButton;
        [SerializeField] private Button _uninstallingButton;
        [SerializeField] private Button _openWebButton;
        [SerializeField] private Button _downloadMobileAppButton;
        /// <summary>
        /// Turned on whenever any main action, web or mobile button is shown, and off at the start
        /// of each state update.
        /// </summary>
        [SerializeField] private GameObject _buttonOutlineUI;
        [Header("- Progress")]
        [SerializeField] private CanvasGroup _progressUI;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private TMP_Text _progressText;
        [SerializeField] private TMP_Text _progressReverseText;
        [SerializeField] private Button _progressPlayButton;
        [SerializeField] private Button _progressPauseButton;
        [SerializeField] private Button _progressCancelButton;
        [Header("- ETC")]
        [SerializeField] private GameObject _comingSoonUI;
        /// <summary>
        /// Parent under which the addressable thumbnail prefab is instantiated.
        /// </summary>
        [SerializeField] private RectTransform _thumbnailAnimParent;
        [Header("- Highlight")]
        [SerializeField] private DOTweenAnimation[] highlightsAnim;
        [SerializeField] private DOTweenAnimation[] unhighlightsAnim;
        [SerializeField] private string highlightId;
        [SerializeField] private string unhighlightId;
        [Header("- Promotion")]
        [SerializeField] private GameObject _promotionNew;
        [SerializeField] private GameObject _promotionUpdated;
        [SerializeField] private GameObject _promotionPopular;
        #region Local Define

        /// <summary> 썸네일 애니메이션 캐싱 변수 </summary>
        private Animator _thumbnailAnim;
        /// <summary> 모바일 앱 다운로드 이벤트 </summary>
        private Action _onDownloadMobileAppEvent;
        /// <summary> 선택한 플랫폼의 앱 상태에 따른 이벤트 </summary>
        private Action<int> _onDetailPlatformDropdownEvent;
        /// <summary> 웹 콘텐츠 선택 이벤트 </summary>
        public Action<string, AppData> OnOpenWebEvent;
        /// <summary> QRCode 표시 이벤트 </summary>
        public Action<string, AppData, RuntimePlatform> OnSelectAppQRCodeEvent;
        /// <summary> 상세페이지 이벤트 </summary>
        public Action<AppData> OnDescriptionEvent;
        #endregion

        /// <summary>
        /// Listeners are added once for the card's lifetime. Each lambda reads _appData.Id and the
        /// callback fields when clicked, so a reused card reports its current app. Every state
        /// button reports the state it stands for: the launch button, for example, sends
        /// AppState.Latest.
        /// </summary>
        private void Awake()
        {
            // - Event
            _installButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Install); });
            _updateButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Update); });
            _launchButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Latest); });
            _installingButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Installing); });
            _updatingButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Updating); });
            _launchingButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Launching); });
            _uninstallingButton.onClick.AddListener(() => { _onAppStateEvent(_appData.Id, AppState.Uninstalling); });
            _progressPlayButton.onClick.AddListener(() => { _onAppProgressEvent(_appData.Id, AppProgress.Play); });
            _progressPauseButton.onClick.AddListener(() => { _onAppProgressEvent(_appData.Id, AppProgress.Pause); });
            _progressCancelButton.onClick.AddListener(() => { _onAppProgressEvent(_appData.Id, AppProgress.Cancel); });
            _deleteButton.onClick.AddListener(() => { _onDeleteAppEvent(_appData.Id); });
            _downloadMobileAppButton.onClick.AddListener(() => { _onDownloadMobileAppEvent?.Invoke(); });
            // The -1 reset means the next pick differs from the stored value even when the same
            // platform is chosen again. The option >= 0 check below drops a negative index.
            _detailButton.onClick.AddListener(() => { _detailPlatformDropdown.value = -1;
                _detailPlatformDropdown.Show();
            });
            _detailPlatformDropdown.onValueChanged.AddListener((option) => {
                if (option >= 0)
                    _onDetailPlatformDropdownEvent?.Invoke(option); });
            _descriptionButton.onClick.AddListener(() => { OnDescriptionEvent?.Invoke(_appData); });
        }

        /// <summary>
        /// Rebinds the card to a new app. It restores the full dropdown list, stores the data and
        /// callbacks, hides the main buttons and the icon, and waits for the icon request. Only
        /// then, for Card items, does it start the thumbnail load without awaiting it.
        /// </summary>
        public async override UniTask Func_Initialize(AppData appData, OnAppStateEvent onAppStateEvent, OnAppProgressEvent onAppProgressEvent, Action<string> onDeleteAppEvent)
        {
            // - 초기화
            _detailPlatformDropdown.ClearOptions();
            // ToList gives the dropdown its own list, so the RemoveAt calls in Func_UpdateAppState
            // do not touch the cached option list.
            _detailPlatformDropdown.AddOptions(_detailPlatformDropdownOptionCache.CachedOptionDatas.ToList());

            // - 데이터
            _appData = appData;
            _onAppStateEvent = onAppStateEvent;
            _onAppProgressEvent = onAppProgressEvent;
            _onDeleteAppEvent = onDeleteAppEvent;
            _detailButton.gameObject.SetActive(false);
            _installButton.gameObject.SetActive(false);
            _updateButton.gameObject.SetActive(false);
            _launchButton.gameObject.SetActive(false);
            _deleteButton.gameObject.SetActive(false);

            // The icon stays hidden until Func_LoadThumbnail decides between the icon and the
            // thumbnail animation.
            _appIconImage.gameObject.SetActive(false);
            _appNameText.text = _appData.Name;
            _appDescriptionText.text = _appData.Description;

            _promotionNew.SetActive(false);
            _promotionPopular.SetActive(false);

            // - 색상
            if (_appIconBack != null)
                _appIconBack.color = _appData.ConvertedColorHex;

            await Func_UpdateAppIcon();

            // - 타입 별 처리
            if (_itemType == ItemType.Card)
                Func_LoadThumbnail();
        }

        /// <summary>
        /// Clears every callback so a returned card cannot fire handlers bound to its previous app.
        /// It also removes the atlas handler added in Func_OnSpawn, so the count of subscriptions
        /// stays balanced across reuse.
        /// </summary>
        public override void Func_OnDespawn()
        {
            _onAppStateEvent = null;
            _onAppProgressEvent = null;
            _onDeleteAppEvent = null;
            OnOpenWebEvent = null;
            _onDownloadMobileAppEvent = null;
            _onDetailPlatformDropdownEvent = null;
            _appNameText.text = null;
            _appDescriptionText.text = null;
            _appVersionText.text = null;
            _texturePacker.OnAtlasExpanded -= Func_OnAtlasExpanded;
            
            // Releases the instantiated thumbnail through Addressables, which also destroys its
            // GameObject.
            if (_thumbnailAnim != null)
                Addressables.ReleaseInstance(_thumbnailAnim.gameObject);
            
            _detailPlatformDropdown.ClearOptions();
            _detailPlatformDropdown.AddOptions(_detailPlatformDropdownOptionCache.CachedOptionDatas.ToList());
            
            OnSelectAppQRCodeEvent = null;
            OnDescriptionEvent = null;
        }

        /// <summary>
        /// Mirrors Func_OnDespawn before reuse, except that it subscribes to the packer's atlas
        /// expansion rather than unsubscribing.
        /// </summary>
        public override void Func_OnSpawn()
        {
            _onAppStateEvent = null;
            _onAppProgressEvent = null;
            _onDeleteAppEvent = null;
            OnOpenWebEvent = null;
            _onDownloadMobileAppEvent = null;
            _onDetailPlatformDropdownEvent = null;
            _appNameText.text = null;
            _appDescriptionText.text = null;
            _appVersionText.text = null;
            _texturePacker.OnAtlasExpanded += Func_OnAtlasExpanded;
            
            _detailPlatformDropdown.ClearOptions();
            _detailPlatformDropdown.AddOptions(_detailPlatformDropdownOptionCache.CachedOptionDatas.ToList());
            
            OnSelectAppQRCodeEvent = null;
            OnDescriptionEvent = null;
        }

        /// <summary>
        /// Re-reads this app's sprite from the packer by app id each time the packer reports an
        /// expanded atlas. The image then shows whatever sprite the packer now returns for that id.
        /// </summary>
        void Func_OnAtlasExpanded()
        {
            _appIconImage.sprite = _texturePacker.Func_GetSprite(_appData.Id);
        }

        /// <summary>
        /// Requests the icon through the GPM cache storage and hands the texture to the shared
        /// texture packer under the app id. It returns without a request when there is no data or
        /// no icon URL.
        /// </summary>
        async UniTask Func_UpdateAppIcon()
        {
            if (_appData == null)
                return;

            if (_appData != null && string.IsNullOrEmpty(_appData.IconUrl))
                return;
            
            await GpmCacheStorage.RequestTexture(_appData.IconUrl, false, async (cachedTexture) =>
            {
                // The callback acts only when the result is null or its requested flag is set. A
                // null result hides the icon image.
                if (cachedTexture == null || cachedTexture.requested)
                {
                    await UniTask.CompletedTask;
                    if (cachedTexture != null)
                    {
                        // The packer returns the sprite for this app id, and the cached texture
                        // object is then destroyed.
                        _appIconImage.sprite = _texturePacker.Func_GetOrAddTexture(_appData.Id, cachedTexture.texture);
                        cachedTexture.DestroyTexture();
                    }
                    else
                    {
                        _appIconImage.gameObject.SetActive(false);
                    }
                }
            })
            .ToUniTask(PlayerLoopTiming.Update)
            .AttachExternalCancellation(destroyCancellationToken);
        }

        /// <summary>
        /// Loads the thumbnail animation without being awaited; every exception is caught and
        /// logged here. It reads the download size, downloads dependencies only when the size is
        /// above zero, instantiates the prefab under the thumbnail parent, and hides the icon once
        /// the instance is kept. An empty path or any failure shows the icon instead.
        /// </summary>
        async void Func_LoadThumbnail()
        {
            // Snapshot of the data reference, compared after the awaits to detect a card rebound
            // to another app in the meantime.
            AppData appData = _appData;
            if (!string.IsNullOrEmpty(_appData.ThumbPath))
            {
                try
                {
                    var sizeHandle = Addressables.GetDownloadSizeAsync(_appData.ThumbPath);
                    long size = await sizeHandle;
                    // The size handle is released right after its value is read.
                    Addressables.Release(sizeHandle);
                    if (size > 0)
                    {
                        var handle = Addressables.DownloadDependenciesAsync(_appData.ThumbPath, false);
                        await handle.Task;
                        Addressables.Release(handle);
                    }
                    var animGo = await Addressables.InstantiateAsync(_appData.ThumbPath, _thumbnailAnimParent, false);
                    // 기다리는 동안 반환되었거나 다른 앱으로 초기화된 카드라면 만든 썸네일을 해제
                    if (_appData != appData || !gameObject.activeSelf)
                    {
                        Addressables.ReleaseInstance(animGo);
                        return;
                    }
                    // 먼저 끝난 같은 앱의 썸네일은 해제
                    if (_thumbnailAnim != null)
                        Addressables.ReleaseInstance(_thumbnailAnim.gameObject);
                    _thumbnailAnim = animGo.GetComponent<Animator>();
                    _appIconImage.gameObject.SetActive(false);
                }
                catch (Exception ex)
                {
                    // Builds a JSON log entry; the exception's type name is the key and its
                    // message the value.
                    var log = new Newtonsoft.Json.Linq.JObject();
                    log.Add("log", "app thumb error");
                    log.Add("Id", _appData.Id);
                    log.Add("ThumbPath", _appData.ThumbPath);
                    log.Add(ex.GetType().Name, ex.Message);

                    GP_ContentDebug.Func_ContentLog(log.ToString());

                    _appIconImage.gameObject.SetActive(true);
                }
            }
            else
            {
                _appIconImage.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Recomputes all buttons from the app data; it does nothing when no app is bound.
        /// Everything is hidden first, so exactly the controls chosen below end up visible.
        /// </summary>
        public override void Func_UpdateAppState()
        {
            if (_appData != null)
            {
                // - UI
                _installButton.gameObject.SetActive(false);
                _updateButton.gameObject.SetActive(false);
                _launchButton.gameObject.SetActive(false);
                _deleteButton.gameObject.SetActive(false);
                _buttonOutlineUI.gameObject.SetActive(false);

                _installingButton.gameObject.SetActive(false);
                _updatingButton.gameObject.SetActive(false);
                _launchingButton.gameObject.SetActive(false);
                _uninstallingButton.gameObject.SetActive(false);

                _openWebButton.gameObject.SetActive(false);
                _downloadMobileAppButton.gameObject.SetActive(false);

                _progressUI.gameObject.SetActive(false);
                _progressCancelButton.gameObject.SetActive(false);
                _progressPlayButton.gameObject.SetActive(false);
                _progressPauseButton.gameObject.SetActive(false);

                // The current platform runs first, so the fallback logic sees whether a main
                // button already exists.
                Func_UpdateEqualPlatformAppState();
                Func_UpdateOtherPlatformAppState();
                
                // - Detail - Keep only the other platforms this app provides.
                var platformValues = _appData.PlatformDetails.Select(detail => detail.PlatformValue).ToArray();
                // Walks backwards so that RemoveAt does not shift indices not yet visited. With
                // options "A","B","C", platform values {"B","C"} and current "C": C goes as the
                // current platform, B stays, A goes, leaving ["B"].
                for (int i = _detailPlatformDropdown.options.Count - 1; i >= 0; i--)
                {
                    if (platformValues.Count(platform => platform == _detailPlatformDropdown.options[i].text) == 0)
                    {
                        _detailPlatformDropdown.options.RemoveAt(i);
                    }
                    else if (_appData.CurrentPlatformDetailData != null 
                             && _appData.CurrentPlatformDetailData.PlatformValue == _detailPlatformDropdown.options[i].text)
                    {
                        _detailPlatformDropdown.options.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Shows at most one state button for the current platform. States with no case here show
        /// none; Downloading instead shows the progress UI with a cancel button, plus pause while
        /// playing or play while paused.
        /// </summary>
        void Func_UpdateEqualPlatformAppState()
        {
            if (_appData.CurrentPlatformDetailData != null)
            {
                // - Button
                switch (_appData.CurrentPlatformDetailData.LocalAppState)
                {
                    case AppState.Install:
                        _installButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;

                    case AppState.Update:
                        _updateButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;

                    case AppState.Latest:
                        _launchButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;

                    case AppState.Installing:
                        _installingButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;

                    case AppState.Updating:
                        _updatingButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;

                    case AppState.Launching:
                        _launchingButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;

                    case AppState.Uninstalling:
                        _uninstallingButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;
                }

                // - Download
                if (_appData.CurrentPlatformDetailData.LocalAppState == AppState.Downloading)
                {
                    _progressUI.gameObject.SetActive(true);
                    _progressCancelButton.gameObject.SetActive(true);
                    switch (_appData.CurrentPlatformDetailData.LocalAppProgress)
                    {
                        case AppProgress.Play:
                            _progressPauseButton.gameObject.SetActive(true);
                            break;

                        case AppProgress.Pause:
                            _progressPlayButton.gameObject.SetActive(true);
                            break;
                    }
                }

                // - Promotion
                if (_appData.CurrentPlatformDetailData.Promotion != null)
                {
                    var promotion = _appData.CurrentPlatformDetailData.Promotion;
                    _promotionNew.SetActive(promotion.IsNew);
                    _promotionPopular.SetActive(promotion.IsPopular);
                }
            }
        }

        /// <summary>
        /// Sets up the fallback main button and the dropdown handlers for other platforms.
        /// hasMainButton starts true when a current-platform detail exists, so fallbacks appear
        /// only for apps lacking one. The array order sets priority: WebGL first, then Android,
        /// then iPhone; the first one found takes the single main button. OSX only ever gets a
        /// dropdown handler.
        /// </summary>
        void Func_UpdateOtherPlatformAppState()
        {
            var hasMainButton = _appData.CurrentPlatformDetailData != null;
            // The dropdown handler is rebuilt as a multicast delegate on each update, so handlers
            // from an earlier update are dropped first.
            _onDetailPlatformDropdownEvent = null;

            // - Detail - Button State by Other Platform
            var platforms = new[]
            {
                RuntimePlatform.WebGLPlayer,
                RuntimePlatform.Android,
                RuntimePlatform.IPhonePlayer,
                RuntimePlatform.OSXPlayer
            };
            foreach (var platform in platforms)
            {
                // Find gives the first detail for the platform, or null when the app does not
                // offer it.
                var foundDetail = _appData.PlatformDetails.Find(detail => detail.Platform == platform);
                if (foundDetail != null)
                {
                    if (foundDetail.Platform == RuntimePlatform.WebGLPlayer)
                    {
                        if (!hasMainButton)
                        {
                            // The old listeners are removed so repeated updates leave one web
                            // handler, not several.
                            _openWebButton.onClick.RemoveAllListeners();
                            _openWebButton.onClick.AddListener(() =>
                            {
                                OnOpenWebEvent?.Invoke(foundDetail.WebContentUrl, _appData);
                            });
                            
                            hasMainButton = true;
                            _buttonOutlineUI.gameObject.SetActive(true);
                            _openWebButton.gameObject.SetActive(true);
                        }

                        // Each added handler compares the picked option's text with its own
                        // PlatformValue, so of all combined handlers only the matching platform
                        // acts. The index refers to the filtered dropdown list.
                        _onDetailPlatformDropdownEvent += (option) =>
                        {
                            if (_detailPlatformDropdown.options[option].text == foundDetail.PlatformValue)
                                Application.OpenURL(foundDetail.WebContentUrl);
                        };
                    }

                    if (foundDetail.Platform == RuntimePlatform.Android || foundDetail.Platform == RuntimePlatform.IPhonePlayer)
                    {
                        if (!hasMainButton)
                        {
                            // Example: an app with Android and iPhone details but no
                            // current-platform detail. Android claims the mobile button with its
                            // store path; iPhone gets only a dropdown handler.
                            _onDownloadMobileAppEvent = () =>
                            {
                                OnSelectAppQRCodeEvent?.Invoke(foundDetail.Installation.StorePath, _appData, foundDetail.Platform);
                            };
                            
                            hasMainButton = true;
                            _buttonOutlineUI.gameObject.SetActive(true);
                            _downloadMobileAppButton.gameObject.SetActive(true);
                        }

                        _onDetailPlatformDropdownEvent += (option) =>
                        {
                            if (_detailPlatformDropdown.options[option].text == foundDetail.PlatformValue)
                                OnSelectAppQRCodeEvent?.Invoke(foundDetail.Installation.StorePath, _appData, foundDetail.Platform);
                        };
                    }

                    if (foundDetail.Platform == RuntimePlatform.OSXPlayer)
                    {
                        _onDetailPlatformDropdownEvent += (option) =>
                        {
                            if (_detailPlatformDropdown.options[option].text == foundDetail.PlatformValue)
                                Application.OpenURL(foundDetail.Installation.DownloadPage);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Writes the value straight to the slider, so its meaning follows the slider's min and
        /// max.
        /// </summary>
        public void Report(float value)
        {
            _progressSlider.value = value;
        }

        /// <summary>
        /// Pauses the unhighlight tweens before restarting the highlight ones, so the two do not
        /// fight. Resetting Normal keeps a pending exit trigger from firing after Hover.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            foreach (var unhighlight in unhighlightsAnim)
            {
                unhighlight.DOPause();
            }
            foreach (var highlight in highlightsAnim)
            {
                highlight.DORestartById(highlightId);
            }

            if (_thumbnailAnim != null)
            {
                _thumbnailAnim.ResetTrigger("Normal");
                _thumbnailAnim.SetTrigger("Hover");
            }
        }

        /// <summary>
        /// Mirror of pointer enter: the highlight tweens pause, the unhighlight tweens restart, and
        /// a pending Hover trigger is reset before Normal is set.
        /// </summary>
        public override void OnPointerExit(PointerEventData eventData)
        {
            foreach (var highlight in highlightsAnim)
            {
                highlight.DOPause();
            }
            foreach (var unhighlight in unhighlightsAnim)
            {
                unhighlight.DORestartById(unhighlightId);
            }

            if (_thumbnailAnim != null)
            {
                _thumbnailAnim.ResetTrigger("Hover");
                _thumbnailAnim.SetTrigger("Normal");
            }
        }
    }
}
