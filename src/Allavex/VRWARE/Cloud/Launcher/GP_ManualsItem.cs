/*
 * Displays one manual entry: a title, a button tinted with the entry's color when it has a URL or
 * a coming-soon placeholder when it does not, and an icon downloaded from IconUrl. Func_Initialize
 * stores the data, rebuilds the click callback to forward Url to the supplied handler, then awaits
 * the icon load. The pool calls Func_OnSpawn and Func_OnDespawn to reset the callback and title
 * between uses.
 */
using System;
using Cysharp.Threading.Tasks;
using Allavex.Framework.Core;
using Allavex.Framework.Core.Optimization;
using Gpm.CacheStorage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_ManualsItem : MonoBehaviour, GP_IPoolable
    {
        [Header("- Texture Packer")]
        [SerializeField] protected GP_GridTexturePacker _texturePacker;

        [Header("- UI")]
        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] protected LayoutElement _layoutElement;
        [SerializeField] private Image _manualIconImage;
        [SerializeField] private TMP_Text _manualTitleText;

        [Header("- Button")]
        [SerializeField] private GameObject _manualButtonUI;
        [SerializeField] private Button _manualButton;
        [SerializeField] private Image _buttonBorderImage;
        [SerializeField] private Image _buttonFillImage;

        [Header(" Comming Soon")]
        [SerializeField] private GameObject _commingSoonUI;

        protected ManualsData _manualsData;
        /// <summary>
        /// Only Func_Initialize sets this; spawn, despawn and re-initialize clear it. The button
        /// listener invokes it directly.
        /// </summary>
        protected Action _onManualsEvent;

        private void Awake()
        {
            // The listener is added once per instance and reads _onManualsEvent at click time.
            // Re-initializing a pooled item therefore changes what a click does without adding
            // more listeners.
            _manualButton.onClick.AddListener(() =>
            {
                _onManualsEvent.Invoke();
            });
        }

        private void OnDestroy()
        {
        }

        public void Func_OnDespawn()
        {
            _onManualsEvent = null;
            _manualTitleText.text = null;
            _buttonBorderImage.color = Color.black;
            _buttonFillImage.color = Color.white;
        }

        public void Func_OnSpawn()
        {
            _onManualsEvent = null;
            _manualTitleText.text = null;
        }

        public async UniTask Func_Initialize(ManualsData manualsData, Action<string> onOpenManual)
        {
            _manualsData = manualsData;

            // Remove All Events
            _onManualsEvent = null;
            _manualTitleText.text = null;

            // Add Events
            _onManualsEvent = () =>
            {
                // Reads _manualsData.Url at click time rather than capturing it now, so it uses
                // whatever data the item holds at that moment.
                onOpenManual.Invoke(_manualsData.Url);
            };

            _manualTitleText.text = _manualsData.Title;

            // A null or empty Url means coming soon: the button UI is hidden and made
            // non-interactable, and its images are set to clear.
            bool isHasUrl = !string.IsNullOrEmpty(_manualsData.Url);

            _manualButtonUI.SetActive(isHasUrl);
            _commingSoonUI.SetActive(!isHasUrl);

            _manualButton.interactable = isHasUrl;
            
            if (isHasUrl)
            {
                _buttonBorderImage.color = _manualsData.ConvertedColorHex;
                _buttonFillImage.color = _manualsData.ConvertedColorHex;
            }
            else
            {
                _buttonBorderImage.color = Color.clear;
                _buttonFillImage.color = Color.clear;
            }

            _buttonBorderImage.gameObject.SetActive(false);
            _buttonFillImage.gameObject.SetActive(false);

            await Func_UpdateManualIcon();
        }

        private async UniTask Func_UpdateManualIcon()
        {
            await GpmCacheStorage.RequestTexture(_manualsData.IconUrl, autoCachingOn: false, onTextureLoad: async (cachedTexture) =>
            {
                // Acts only when the callback gives no texture or one whose requested flag is set.
                // A null texture hides the icon.
                if (cachedTexture == null || cachedTexture.requested)
                {
                    await UniTask.CompletedTask;

                    if (cachedTexture != null)
                    {
                        // The sprite is taken from the shared packer under the entry's Id before
                        // the downloaded texture is destroyed below.
                        Sprite sprite = _texturePacker.Func_GetOrAddTexture(_manualsData.Id, cachedTexture.texture);
                        _manualIconImage.sprite = sprite;
                        _manualIconImage.gameObject.SetActive(true);
                        cachedTexture.DestroyTexture();
                    }
                    else
                    {
                        _manualIconImage.gameObject.SetActive(false);
                    }
                }
            }).ToUniTask(PlayerLoopTiming.Update).AttachExternalCancellation(destroyCancellationToken);
        }


        /// <summary>
        /// Hides without deactivating the object: alpha goes to 0, raycasts are off, and
        /// ignoreLayout makes the layout group skip the item.
        /// </summary>
        public void Func_SetActive(bool active)
        {
            _canvasGroup.alpha = active ? 1 : 0;
            _canvasGroup.blocksRaycasts = active;
            _layoutElement.ignoreLayout = !active;
        }
    }
}
