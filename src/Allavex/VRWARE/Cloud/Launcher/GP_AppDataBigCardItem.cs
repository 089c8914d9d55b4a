/*
 * Shows one app as a big card in the launcher list, with its name, description, icon or animated
 * thumbnail, supported-platform badges, and the action buttons that match the app's local install
 * state. The card is pooled. Func_OnSpawn clears the old callbacks and subscribes to the texture
 * packer. Func_Initialize binds an AppData and its callbacks, loads the icon through
 * GpmCacheStorage and, for Card items, starts loading an Addressables thumbnail.
 * Func_UpdateAppState then picks the visible buttons and wires links for the app's other
 * platforms. The button listeners are added once in Awake and read _appData when clicked, so they
 * follow whichever app the card holds. Func_OnDespawn undoes the spawn-time state before the card
 * returns to the pool.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Allavex.Framework.Core;
using Allavex.Framework.Core.UI;
using Gpm.CacheStorage;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    // 큰 카드형
    public class GP_AppDataBigCardItem : GP_AppDataBaseItem, IProgress<float>
    {
        [Header("- UI")]
        [SerializeField] private RectTransform _itemRect = null;
        [SerializeField] private CanvasGroup _itemGroup = null;
        [SerializeField] private Image _appIconImage = null;
        [SerializeField] private Image _appIconBack = null;
        [SerializeField] private Image _appItemBack = null;

        // 병합된 정보
        [Header("- Detail")]
        [SerializeField] private Button _detailButton = null;
        [SerializeField] private TMP_Dropdown _detailPlatformDropdown = null;
        /// <summary>
        /// Holds the full list of platform options; it is restored into the dropdown on initialize,
        /// spawn and despawn, because Func_UpdateAppState removes entries from the live list.
        /// </summary>
        [SerializeField] private GP_TMPDropdownOptionCache _detailPlatformDropdownOptionCache = null;
        [Space(5f)]
        [SerializeField] private Button _detailLinkButton = null;
        [SerializeField] private TMP_Text _detailLinkText = null;

        // 텍스트
        [Header("- Text")]
        [SerializeField] private TMP_Text _appNameText = null;
        [SerializeField] private TMP_Text _appDescriptionText = null;
        [SerializeField] private TMP_Text _appVersionText = null;

        [Header("- Button")]
        [SerializeField] private Button _installButton = null;
        [SerializeField] private Button _updateButton = null;
        [SerializeField] private Button _launchButton = null;
        [SerializeField] private Button _deleteButton = null;
        [SerializeField] private Button _installingButton = null;
        [SerializeField] private Button _updatingButton = null;
        [SerializeField] private Button _launchingButton = null;
        [SerializeField] private Button _uninstallingButton = null;
        [SerializeField] private Button _openWebButton = null;            // opens the web browser
        [SerializeField] private Button _downloadMobileAppButton = null;  // opens Google Play or the App Store
        /// <summary>
        /// Outline shown together with whichever main action button is visible; Func_UpdateAppState
        /// hides it first and the per-state branches turn it back on.
        /// </summary>
        [SerializeField] private GameObject _buttonOutlineUI = null;

        [Header("- Progress")]
        [SerializeField] private CanvasGroup _progressUI = null;
        [SerializeField] private Slider _progressSlider = null;
        [SerializeField] private TMP_Text _progressText = null;
        [SerializeField] private TMP_Text _progressReverseText = null;
        [SerializeField] private Button _progressPlayButton = null;
        [SerializeField] private Button _progressPauseButton = null;
        [SerializeField] private Button _progressCancelButton = null;

        // App Support Platform
        [Header("- Support Platform")]
        [SerializeField] private Button _supportWindowsButton = null;
        [SerializeField] private Button _supportWebButton = null;
        [SerializeField] private Button _supportAndroidButton = null;
        [SerializeField] private Button _supportIosButton = null;
        [SerializeField] private Button _supportMacOsButton = null;

        // ETC
        [Header("- ETC")]
        [SerializeField] private GameObject _comingSoonUI = null;
        [SerializeField] private RectTransform _thumbnailAnimParent = null;
        /// <summary>
        /// Animator on the Addressables instance created by Func_LoadThumbnail; stays null when the
        /// app has no thumbnail path, and the hover handlers then skip the triggers.
        /// </summary>
        private Animator _thumbnailAnim = null;
        /// <summary>
        /// Invoked by the mobile download button; Func_UpdateOtherPlatformAppState sets it only
        /// when an Android or iOS detail becomes the main button.
        /// </summary>
        private Action _onDownloadMobileAppEvent = null;
        /// <summary>
        /// Multicast delegate rebuilt on each Func_UpdateOtherPlatformAppState call, with one
        /// handler per web, mobile or Mac detail; each handler reacts only to its own option text.
        /// </summary>
        private Action<int> _onDetailPlatformDropdownEvent = null;
        /// <summary>
        /// Set by Func_UpdateAppState only when the app has a detail page URL.
        /// </summary>
        private Action _onAppDetailsEvent = null;

        // events
        public Action<AppData> OnSelectAppSpecsEvent = null;
        public Action<string, AppData> OnOpenWebEvent = null;
        public Action<string, AppData, RuntimePlatform> OnSelectAppQRCodeEvent = null;

        private void Awake()
        {
            // Each lambda reads _appData and the callback fields when the click happens, not when
            // it is registered, so one registration serves every app this pooled card is later
            // bound to. The launch button reports AppState.Latest, the state under which
            // Func_UpdateEqualPlatformAppState shows it.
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
            _detailButton.onClick.AddListener(() => { OnSelectAppSpecsEvent?.Invoke(_appData); });
            // Negative indices are ignored before forwarding, because the platform handlers use
            // the value to index the options list.
            _detailPlatformDropdown.onValueChanged.AddListener((option) =>
            {
                if (option < 0)
                {
                    return;
                }

                _onDetailPlatformDropdownEvent?.Invoke(option);
            });
            _detailLinkButton.onClick.AddListener(() => { _onAppDetailsEvent?.Invoke(); });
        }

        public override async UniTask Func_Initialize(AppData appData, OnAppStateEvent onAppStateEvent, OnAppProgressEvent onAppProgressEvent, Action<string> onDeleteAppEvent)
        {
            // Restores the full option list before any pruning, so options removed for a previous
            // app come back.
            _detailPlatformDropdown.ClearOptions();
            _detailPlatformDropdown.AddOptions(_detailPlatformDropdownOptionCache.CachedOptionDatas.ToList());

            _appData = appData;
            _onAppStateEvent = onAppStateEvent;
            _onAppProgressEvent = onAppProgressEvent;
            _onDeleteAppEvent = onDeleteAppEvent;

            // 초기화
            _detailButton.gameObject.SetActive(false);
            // Hides the main buttons and the icon until the state and thumbnail logic decide what
            // to show.
            _installButton.gameObject.SetActive(false);
            _updateButton.gameObject.SetActive(false);
            _launchButton.gameObject.SetActive(false);
            _deleteButton.gameObject.SetActive(false);
            _appIconImage.gameObject.SetActive(false);

            // 앱 정보
            _appNameText.text = _appData.Name;
            _appDescriptionText.text = _appData.Description;

            // 버전 목록이 있을 때 리스트 오픈
            if (_appData.PlatformDetails.Count >= 2)
            {
                _detailButton.gameObject.SetActive(true);
            }

            //  앱 버전 플랫폼 체크
            RuntimePlatform[] platforms = _appData.PlatformDetails.Select((detail) => detail.Platform).ToArray();
            _supportWindowsButton.gameObject.SetActive(GP_Utility.Platform(true) != RuntimePlatform.WindowsPlayer && platforms.Contains(RuntimePlatform.WindowsPlayer));
            _supportWebButton.gameObject.SetActive(GP_Utility.Platform(true) != RuntimePlatform.WebGLPlayer && platforms.Contains(RuntimePlatform.WebGLPlayer));
            _supportAndroidButton.gameObject.SetActive(GP_Utility.Platform(true) != RuntimePlatform.Android && platforms.Contains(RuntimePlatform.Android));
            _supportIosButton.gameObject.SetActive(GP_Utility.Platform(true) != RuntimePlatform.IPhonePlayer && platforms.Contains(RuntimePlatform.IPhonePlayer));
            _supportMacOsButton.gameObject.SetActive(GP_Utility.Platform(true) != RuntimePlatform.OSXPlayer && platforms.Contains(RuntimePlatform.OSXPlayer));

            // 앱 상세 링크
            _detailLinkText.color = _appData.ConvertedColorHex;

            // The icon is awaited, but Func_LoadThumbnail is async void and runs on its own, so
            // Initialize can return before the thumbnail exists.
            await Func_UpdateAppIcon();
            if (_itemType == ItemType.Card)
            {
                Func_LoadThumbnail();
            }

            return;
        }

        public override void Func_OnDespawn()
        {
            // 등록된 이벤트 전부 제거
            _onAppStateEvent = null;
            _onAppProgressEvent = null;
            _onDeleteAppEvent = null;
            OnOpenWebEvent = null;
            _onDownloadMobileAppEvent = null;
            _onDetailPlatformDropdownEvent = null;
            _onAppDetailsEvent = null;

            // 가시적인 UI 초기화
            _appNameText.text = null;
            _appDescriptionText.text = null;
            _appVersionText.text = null;
            // Matches the subscription in Func_OnSpawn; the two must stay paired, or one card
            // would end up with duplicate or missing atlas handlers.
            _texturePacker.OnAtlasExpanded -= Func_OnAtlasExpanded;

            if (_thumbnailAnim != null)
            {
                // The thumbnail was created through Addressables with tracking, so it is released
                // through Addressables rather than destroyed directly.
                Addressables.ReleaseInstance(_thumbnailAnim.gameObject);
            }
            _detailPlatformDropdown.ClearOptions();
            _detailPlatformDropdown.AddOptions(_detailPlatformDropdownOptionCache.CachedOptionDatas.ToList());

            _detailLinkText.color = Color.black;
            // Resets to the same unhovered colours that OnPointerExit sets.
            _appIconBack.color = new Color32(240, 240, 240, 255);
            // A zero duration applies white at once and replaces any hover fade still running.
            _appItemBack.CrossFadeColor(Color.white, 0f, true, false);

            OnSelectAppSpecsEvent = null;
            OnSelectAppQRCodeEvent = null;
        }

        public override void Func_OnSpawn()
        {
            // Clears the same state as despawn, so a fresh or reused card starts with no callbacks
            // and empty text.
            _onAppStateEvent = null;
            _onAppProgressEvent = null;
            _onDeleteAppEvent = null;
            OnOpenWebEvent = null;
            _onDownloadMobileAppEvent = null;
            _onDetailPlatformDropdownEvent = null;
            _onAppDetailsEvent = null;

            _appNameText.text = null;
            _appDescriptionText.text = null;
            _appVersionText.text = null;
            // Subscribes so the icon sprite can be fetched again when the shared packer grows its
            // atlas.
            _texturePacker.OnAtlasExpanded += Func_OnAtlasExpanded;

            _detailPlatformDropdown.ClearOptions();
            _detailPlatformDropdown.AddOptions(_detailPlatformDropdownOptionCache.CachedOptionDatas.ToList());

            _detailLinkText.color = Color.black;
            _appIconBack.color = new Color32(240, 240, 240, 255);
            _appItemBack.CrossFadeColor(Color.white, 0f, true, false);

            OnSelectAppSpecsEvent = null;
            OnSelectAppQRCodeEvent = null;
        }

        /// <summary>
        /// Asks the packer again for the sprite stored under this app's id, keeping the icon
        /// current after the atlas changes.
        /// </summary>
        private void Func_OnAtlasExpanded()
        {
            _appIconImage.sprite = _texturePacker.Func_GetSprite(_appData.Id);
        }

        /// <summary>
        /// Returns without a request when there is no app or no icon URL, leaving the icon hidden
        /// as Func_Initialize set it.
        /// </summary>
        private async UniTask Func_UpdateAppIcon()
        {
            if (_appData == null)
            {
                return;
            }
            else if (_appData != null && string.IsNullOrEmpty(_appData.IconUrl))
            {
                return;
            }

            // The request's completion is tied to destroyCancellationToken, so awaiting it ends if
            // the card is destroyed.
            await GpmCacheStorage.RequestTexture(_appData.IconUrl, false, async (cachedTexture) =>
            {
                // The callback acts only when the result is null or its requested flag is set;
                // other calls fall through with no UI change.
                if (cachedTexture == null || cachedTexture.requested)
                {
                    await UniTask.CompletedTask;
                    if (cachedTexture == null)
                    {
                        _appIconImage.gameObject.SetActive(false);
                    }
                    else
                    {
                        // The packer stores the texture under the app id and returns a sprite, and
                        // Func_OnAtlasExpanded later fetches that sprite again.
                        _appIconImage.sprite = _texturePacker.Func_GetOrAddTexture(_appData.Id, cachedTexture.texture);
                        cachedTexture.DestroyTexture(); // 텍스처 PNG 전환 완료되면 파괴해야함
                    }
                }
            }).ToUniTask().AttachExternalCancellation(destroyCancellationToken);
        }

        /// <summary>
        /// Declared async void, so every failure must be caught inside; the catch block logs the
        /// error and falls back to the icon.
        /// </summary>
        private async void Func_LoadThumbnail()
        {
            // Remembers which app started the load, so later steps can tell whether the card was
            // rebound while it waited.
            AppData appData = _appData;
            try
            {
                if (string.IsNullOrEmpty(_appData.ThumbPath) == false)
                {
                    // Dependencies are downloaded only when Addressables reports a size above
                    // zero, that is, when some content is not yet local; both handles are released
                    // once they are awaited.
                    var sizeHandle = Addressables.GetDownloadSizeAsync(_appData.ThumbPath);
                    var size = await sizeHandle;
                    Addressables.Release(sizeHandle);
                    if (size > 0L)
                    {
                        AsyncOperationHandle handle = Addressables.DownloadDependenciesAsync(_appData.ThumbPath);
                        await handle.Task;
                        Addressables.Release(handle);
                    }

                    // The last argument enables handle tracking, which lets
                    // Addressables.ReleaseInstance free the instance later.
                    GameObject animObj = await Addressables.InstantiateAsync(_appData.ThumbPath, _thumbnailAnimParent, false, true);
                    // 기다리는 동안 반환되었거나 다른 앱으로 초기화된 카드라면 만든 썸네일을 해제
                    if (_appData != appData || !gameObject.activeSelf)
                    {
                        Addressables.ReleaseInstance(animObj);
                        return;
                    }
                    // 먼저 끝난 같은 앱의 썸네일은 해제
                    if (_thumbnailAnim != null)
                    {
                        Addressables.ReleaseInstance(_thumbnailAnim.gameObject);
                    }
                    _thumbnailAnim = animObj.GetComponent<Animator>();
                    // The thumbnail takes the icon's place, so the icon stays hidden.
                    _appIconImage.gameObject.SetActive(false);
                }
                else
                {
                    // Without a thumbnail path, the icon is shown instead.
                    _appIconImage.gameObject.SetActive(true);
                }
            }
            catch (Exception e)
            {
                // Logs one JSON object holding the app id, the thumbnail path and the exception's
                // type name as a key with its message as the value.
                JObject json = new JObject();
                json.Add("log", $"app thumb error");
                json.Add("Id", _appData.Id);
                json.Add("ThumbPath", _appData.ThumbPath);
                json.Add(e.GetType().Name, e.Message);
                GP_ContentDebug.Func_ContentLog(json.ToString());

                _appIconImage.gameObject.SetActive(true);
            }
        }

        public override void Func_UpdateAppState()
        {
            // Does nothing when no app is bound.
            if (_appData != null)
            {
                // 초기화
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

                // 플랫폼이 동일할때
                Func_UpdateEqualPlatformAppState();

                // 플랫폼이 동일하지 않을때 (설치 버튼 - 다운로드 or, 링크 방문)
                Func_UpdateOtherPlatformAppState();


                // ========== 앱 설치 상세정보 드롭 다운 제거 ==========

                // 드롭 다운 리팩터
                string[] platformValues = _appData.PlatformDetails.Select((detail) => detail.PlatformValue).ToArray();
                for (int i = (_detailPlatformDropdown.options.Count - 1); i >= 0; --i)
                {
                    // 출시된 플랫폼이 아닌 옵션은 생략
                    if (platformValues.Where((platform) => platform == _detailPlatformDropdown.options[i].text).Count() == 0)
                    {
                        _detailPlatformDropdown.options.RemoveAt(i);
                    }
                    // 현재 로컬에 있는 플랫폼 런처는 생략
                    else if (_appData.CurrentPlatformDetailData != null
                        && _appData.CurrentPlatformDetailData.PlatformValue == _detailPlatformDropdown.options[i].text)
                    {
                        _detailPlatformDropdown.options.RemoveAt(i);
                    }
                    // 사용
                    else
                    {
                        continue;
                    }
                }

                // The detail link is visible only when the app has a detail page URL.
                if (string.IsNullOrEmpty(_appData.AppDetailPage) == false)
                {
                    _detailLinkButton.gameObject.SetActive(true);
                    _onAppDetailsEvent = () => { Application.OpenURL(_appData.AppDetailPage); };
                }
                else
                {
                    _detailLinkButton.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Maps the current platform's local state to a single button. The delete button appears
        /// only in the Update and Latest states, and only when an uninstall file path is recorded.
        /// </summary>
        private void Func_UpdateEqualPlatformAppState()
        {
            if (_appData.CurrentPlatformDetailData != null)
            {
                switch (_appData.CurrentPlatformDetailData.LocalAppState)
                {
                    case AppState.Install:
                        _installButton.gameObject.SetActive(true);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;
                    case AppState.Update:
                        _updateButton.gameObject.SetActive(true);
                        _deleteButton.gameObject.SetActive(string.IsNullOrEmpty(_appData.CurrentPlatformDetailData.LocalUninstallFilePath) == false);
                        _buttonOutlineUI.gameObject.SetActive(true);
                        break;
                    case AppState.Latest:
                        _launchButton.gameObject.SetActive(true);
                        _deleteButton.gameObject.SetActive(string.IsNullOrEmpty(_appData.CurrentPlatformDetailData.LocalUninstallFilePath) == false);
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
                    // Downloading and any other unlisted states show no action button here;
                    // Downloading is handled by the progress block below.
                    default:
                        break;
                }

                // 다운로드 진행 바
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
                        default:
                            break;
                    }
                }
            }
        }

        private void Func_UpdateOtherPlatformAppState()
        {
            // 초기화
            var hasMainButton = _appData.CurrentPlatformDetailData != null;
            // Cleared before the handlers are added with +=, so repeated state updates do not
            // stack old handlers.
            _onDetailPlatformDropdownEvent = null;
            RuntimePlatform[] anotherPlatforms = new RuntimePlatform[] {
                RuntimePlatform.WebGLPlayer,
                RuntimePlatform.Android,
                RuntimePlatform.IPhonePlayer,
                RuntimePlatform.OSXPlayer
            };

            // Web, Android, iOS, Mac이 있는지 확인
            for (int i = 0; i < anotherPlatforms.Length; i++)
            {
                RuntimePlatform platform = anotherPlatforms[i];
                // Find returns the first detail for each platform. Because foundDetail is declared
                // inside the loop, each lambda below keeps its own detail.
                AppData.AppDetailData foundDetail = _appData.PlatformDetails.Find((detail) => detail.Platform == platform);
                if (foundDetail != null)
                {
                    // WebGL
                    if (foundDetail.Platform == RuntimePlatform.WebGLPlayer)
                    {
                        if (hasMainButton == false)
                        {
                            // Listeners are replaced rather than added, because this method runs
                            // on every state update and the card is reused across apps.
                            _openWebButton.onClick.RemoveAllListeners();
                            _openWebButton.onClick.AddListener(() => { OnOpenWebEvent?.Invoke(foundDetail.WebContentUrl, _appData); });
                            hasMainButton = true;
                            _buttonOutlineUI.gameObject.SetActive(true);
                            _openWebButton.gameObject.SetActive(true);
                        }

                        // Every platform handler receives each dropdown change; only the one whose
                        // PlatformValue equals the selected option's text opens its URL.
                        _onDetailPlatformDropdownEvent += (option) =>
                        {
                            if (_detailPlatformDropdown.options[option].text == foundDetail.PlatformValue)
                            {
                                Application.OpenURL(foundDetail.WebContentUrl);
                            }
                        };

                        _supportWebButton.onClick.RemoveAllListeners();
                        _supportWebButton.onClick.AddListener(() =>
                        {
                            Application.OpenURL(foundDetail.WebContentUrl);
                        });
                    }
                    // Android, iOS
                    else if (foundDetail.Platform == RuntimePlatform.Android || foundDetail.Platform == RuntimePlatform.IPhonePlayer)
                    {
                        // 설치 버튼
                        if (hasMainButton == false)
                        {
                            // The mobile main button opens the store path of the first Android or
                            // iOS detail found, with Android checked first.
                            _onDownloadMobileAppEvent = () =>
                            {
                                Application.OpenURL(foundDetail.Installation.StorePath);
                            };
                            hasMainButton = true;
                            _buttonOutlineUI.gameObject.SetActive(true);
                            _downloadMobileAppButton.gameObject.SetActive(true);
                        }

                        _onDetailPlatformDropdownEvent += (option) =>
                        {
                            if (_detailPlatformDropdown.options[option].text == foundDetail.PlatformValue)
                            {
                                Application.OpenURL(foundDetail.Installation.StorePath);
                            }
                        };

                        // 지원 플랫폼 버튼
                        if (foundDetail.Platform == RuntimePlatform.Android)
                        {
                            // The mobile badges do not open the store directly; they raise
                            // OnSelectAppQRCodeEvent with the store path, the app and the
                            // platform.
                            _supportAndroidButton.onClick.RemoveAllListeners();
                            _supportAndroidButton.onClick.AddListener(() =>
                            {
                                OnSelectAppQRCodeEvent?.Invoke(foundDetail.Installation.StorePath, _appData, foundDetail.Platform);
                            });
                        }
                        if (foundDetail.Platform == RuntimePlatform.IPhonePlayer)
                        {
                            _supportIosButton.onClick.RemoveAllListeners();
                            _supportIosButton.onClick.AddListener(() =>
                            {
                                OnSelectAppQRCodeEvent?.Invoke(foundDetail.Installation.StorePath, _appData, foundDetail.Platform);
                            });
                        }
                    }
                    // MacOS
                    else if (foundDetail.Platform == RuntimePlatform.OSXPlayer)
                    {
                        // The Mac dropdown option and badge both open the installation download
                        // page.
                        _onDetailPlatformDropdownEvent += (option) =>
                        {
                            if (_detailPlatformDropdown.options[option].text == foundDetail.PlatformValue)
                            {
                                Application.OpenURL(foundDetail.Installation.DownloadPage);
                            }
                        };

                        _supportMacOsButton.onClick.RemoveAllListeners();
                        _supportMacOsButton.onClick.AddListener(() =>
                        {
                            Application.OpenURL(foundDetail.Installation.DownloadPage);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Implements IProgress&lt;float&gt; by writing each reported value straight into the
        /// slider.
        /// </summary>
        public void Report(float value) => _progressSlider.value = value;

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Resetting the opposite trigger first keeps a queued Normal trigger from firing after
            // Hover.
            if (_thumbnailAnim != null)
            {
                _thumbnailAnim.ResetTrigger("Normal");
                _thumbnailAnim.SetTrigger("Hover");
            }
            _appIconBack.color = new Color32(250, 250, 250, 255);
            // Tints the card background toward the app's colour over 0.1 seconds and lightens the
            // icon backing.
            _appItemBack.CrossFadeColor(_appData.ConvertedColorHex, 0.1f, true, false);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            // Mirrors OnPointerEnter, returning to the Normal trigger, the default backing colour
            // and a white background.
            if (_thumbnailAnim != null)
            {
                _thumbnailAnim.ResetTrigger("Hover");
                _thumbnailAnim.SetTrigger("Normal");
            }
            _appIconBack.color = new Color32(240, 240, 240, 255);
            _appItemBack.CrossFadeColor(Color.white, 0.1f, true, false);
        }
    }
}
