/*
 * Shows a description panel for one app: a title, a text and a thumbnail gallery that the user
 * steps through with toggles or horizontal drags. Func_OpenAppDescription stores the data,
 * rebuilds one pooled toggle per thumbnail URL and loads the selected image. Toggles and drags
 * both set _currentThumbnailIndex and call Func_RefreshThumbnail, which downloads the image and
 * keeps only a result that still matches the selection. Each replaced texture is destroyed.
 * Func_InitializeView must run before use to hook the close button and the drag events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Allavex.Framework.Core;
using Allavex.Framework.Core.UI;
using Gpm.CacheStorage;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppDescriptionView : GP_View
    {
        [Header("- Title")]
        [SerializeField] private TMP_Text _titleText;
    
        [Header("- Button")]
        [SerializeField] private Button _closeButton;
    
        [Header("- Description UI")]
        [SerializeField] private CanvasGroup _descriptionUI;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private AspectRatioFitter _thumbnailRatioFitter;
        [SerializeField] private RawImage _thumbnailRawImage;
        [SerializeField] private EventTrigger _eventTrigger;
        /// <summary>
        /// Toggles taken from GP_PoolManager for the current app, in thumbnail order, so toggle i
        /// selects Thumbnails[i].
        /// </summary>
        private List<Toggle> _createdThumbnailToggles = new List<Toggle>();
        
        [Header("- Thumbnail")]
        [SerializeField] private Toggle _thumbnailTogglePrefab;
        [SerializeField] private RectTransform _thumbnailToggleParent;
        
        private AppDescriptionData _currentAppDescriptionData;
        private string _currentAppName;
        /// <summary>
        /// Index into Thumbnails. A refresh resets it to 0 when it is out of range, and drags wrap
        /// it around both ends.
        /// </summary>
        private int _currentThumbnailIndex = 0;
        
        public override void Func_InitializeView()
        {
            // Calling this again would add a second listener and a second pair of trigger entries,
            // so each handler would run twice.
            _closeButton.onClick.AddListener(Func_CloseAppDescription);
          
            EventTrigger.Entry entryOnBeginDrag = new EventTrigger.Entry();
            entryOnBeginDrag.eventID = EventTriggerType.BeginDrag;
            entryOnBeginDrag.callback.AddListener(Func_OnBeginDrag);
            _eventTrigger.triggers.Add(entryOnBeginDrag);
        
            EventTrigger.Entry entryOnEndDrag = new EventTrigger.Entry();
            entryOnEndDrag.eventID = EventTriggerType.EndDrag;
            entryOnEndDrag.callback.AddListener(Func_OnEndDrag);
            _eventTrigger.triggers.Add(entryOnEndDrag);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void Func_OpenAppDescription(string appName, AppDescriptionData appDescription)
        {
            _currentAppName = appName;
            _currentAppDescriptionData = appDescription;
            
            _descriptionUI.gameObject.SetActive(true);
            _titleText.text = appName;
            _descriptionText.text = appDescription.Description;
            
            // Turning the old first toggle on before release fires its listener if it was off,
            // which sets the index to 0 and starts a refresh against the new data. If it was
            // already on, the index keeps its previous value.
            if (_createdThumbnailToggles.Count > 0)
                _createdThumbnailToggles[0].isOn = true;
            
            // Old toggles go back to the pool before new ones are taken, so a released toggle may
            // be reused below.
            Func_ClearThumbnailToggle();
            Func_CreateThumbnailToggle(_currentAppDescriptionData);
            Func_RefreshThumbnail();
        }

        public void Func_CloseAppDescription()
        {
            _descriptionUI.gameObject.SetActive(false);
        }

        private void Func_ClearThumbnailToggle()
        {
            if (_createdThumbnailToggles.Count > 0)
            {
                for (int i = 0; i < _createdThumbnailToggles.Count; i++)
                {
                    GP_PoolManager.Instance.Func_Release(_createdThumbnailToggles[i]);
                }
            }
            
            _createdThumbnailToggles.Clear();
        }
        
        private void Func_CreateThumbnailToggle(AppDescriptionData appDescriptionData)
        {
            for (int i = 0; i < appDescriptionData.Thumbnails.Length; i++)
            {
                // Copies the loop variable so each listener keeps its own index instead of the
                // final value of i.
                var index = i;
                
                Toggle thumbnail =
                    GP_PoolManager.Instance.Func_Get(_thumbnailTogglePrefab, _thumbnailToggleParent);

                thumbnail.transform.SetAsLastSibling();
                thumbnail.interactable = true;
                // Pooled toggles keep listeners from earlier uses, so those are removed before the
                // new one is added.
                thumbnail.onValueChanged.RemoveAllListeners();
                thumbnail.onValueChanged.AddListener((isOn =>
                {
                    if (isOn)
                    {
                        _currentThumbnailIndex = index;
                        Func_RefreshThumbnail();
                    }

                    // The selected toggle becomes non-interactable, and a toggle turned off
                    // becomes clickable again, so the current thumbnail can't be picked twice.
                    thumbnail.interactable = !isOn;
                }));

                _createdThumbnailToggles.Add(thumbnail);
            }
        }

        /// <summary>
        /// async void: callers can't await it, so overlapping calls run side by side and the checks
        /// after the download decide which texture survives.
        /// </summary>
        private async void Func_RefreshThumbnail()
        {
            // Clear
            var t = _thumbnailRawImage.texture;
            // The old texture is detached and destroyed before the download, so the image stays
            // empty while the new one loads.
            _thumbnailRawImage.texture = null;
            
            if(t != null)
                Destroy(t);

            // With no thumbnails the image stays empty and nothing is requested; Thumbnails must
            // not be null.
            if (_currentAppDescriptionData.Thumbnails.Length == 0)
                return;
            
            // Example: index 5 with three thumbnails is reset to 0, and Thumbnails[0] is loaded.
            if(_currentThumbnailIndex < 0 || _currentThumbnailIndex >= _currentAppDescriptionData.Thumbnails.Length)
                _currentThumbnailIndex = 0;
            
            var url = _currentAppDescriptionData.Thumbnails[_currentThumbnailIndex];
            using var www = UnityWebRequestTexture.GetTexture(url);
            
            await www.SendWebRequest();
            var texture = DownloadHandlerTexture.GetContent(www);
            // 기다리는 동안 다른 썸네일이 선택되었다면 받은 텍스처는 버림
            if (_currentAppDescriptionData.Thumbnails.ElementAtOrDefault(_currentThumbnailIndex) != url)
            {
                Destroy(texture);
                return;
            }
            // 겹친 요청이 먼저 넣은 텍스처는 파괴
            if (_thumbnailRawImage.texture != null)
                Destroy(_thumbnailRawImage.texture);
            _thumbnailRawImage.texture = texture;
        }

        private void Func_OnBeginDrag(BaseEventData baseEventData)
        {
            
        }

        /// <summary>
        /// Turns a mostly horizontal drag into a step through the thumbnails: a rightward drag goes
        /// back one and a leftward drag goes forward one, wrapping at both ends.
        /// </summary>
        private void Func_OnEndDrag(BaseEventData baseEventData)
        {
            PointerEventData pointerEventData = baseEventData as PointerEventData;
            
            var drag = pointerEventData.position - pointerEventData.pressPosition;
            var direction = drag.normalized;
            // For a direction (x, y, 0), the cross product with up has z equal to x, so cross.z is
            // positive exactly when the drag points right.
            var cross = Vector3.Cross(direction, Vector3.up);

            if (cross.z > 0)
            {
                var product = Vector3.Dot(direction, Vector3.up);
                // With a unit direction, |y| < 0.7071 means y² < 0.5 and so |x| > |y|: the drag
                // must be more horizontal than vertical. Example: a drag of (100, 20) gives a
                // direction of about (0.98, 0.20), which passes and, being rightward, moves from
                // index 0 to the last thumbnail.
                if (product < 0.7071f && product > -0.7071f)
                {
                    if (_currentAppDescriptionData != null && _currentAppDescriptionData.Thumbnails.Length > 0)
                    {
                        _currentThumbnailIndex--;

                        if (_currentThumbnailIndex < 0)
                        {
                            _currentThumbnailIndex = _currentAppDescriptionData.Thumbnails.Length - 1;
                        }
                        
                        // If that toggle was off, turning it on makes its listener store the same
                        // index and start another refresh.
                        if(_createdThumbnailToggles.Count > _currentThumbnailIndex)
                            _createdThumbnailToggles[_currentThumbnailIndex].isOn = true;
                    }
                    Func_RefreshThumbnail();
                }
            }
            else
            {
                // A zero-length drag normalizes to (0, 0, 0), so cross.z is 0. It lands in this
                // branch with a dot product of 0 and steps forward.
                var product = Vector3.Dot(direction, Vector3.up);
                if (product < 0.7071f && product > -0.7071f)
                {
                    if (_currentAppDescriptionData != null && _currentAppDescriptionData.Thumbnails.Length > 0)
                    {
                        _currentThumbnailIndex++;

                        // Past the last thumbnail the index wraps to 0.
                        if (_currentThumbnailIndex >= _currentAppDescriptionData.Thumbnails.Length)
                        {
                            _currentThumbnailIndex = 0;
                        }
                        
                        if(_createdThumbnailToggles.Count > _currentThumbnailIndex)
                            _createdThumbnailToggles[_currentThumbnailIndex].isOn = true;
                    }
                    Func_RefreshThumbnail();
                }
            }
        }
    }
}
