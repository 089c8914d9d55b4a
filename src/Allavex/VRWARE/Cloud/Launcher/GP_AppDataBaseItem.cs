/*
 * Abstract base for pooled app items drawn as a card or a shortcut. It holds the `AppData` and the
 * state, progress and delete callbacks, which subclasses receive in `Func_Initialize`. Spawn,
 * despawn, state refresh and hover handling are left to subclasses. Hiding uses the canvas group
 * and layout element instead of deactivating the GameObject.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using Allavex.Framework.Core;
using Allavex.Framework.Core.Optimization;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    // 카드, 숏컷 UI 상속
    public abstract class GP_AppDataBaseItem : MonoBehaviour, GP_IPoolable, IPointerEnterHandler, IPointerExitHandler
    {
        protected enum ItemType
        {
            Card,
            Shortcut,
            ShortcutSmall,
        }

        [Header("- UI 타입")]
        [SerializeField] protected ItemType _itemType;
        [Header("- Texture Packer")]
        [SerializeField] protected GP_GridTexturePacker _texturePacker;
        [Header("- UI")]
        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] protected LayoutElement _layoutElement;

        protected AppData _appData;
        protected OnAppStateEvent _onAppStateEvent;
        protected OnAppProgressEvent _onAppProgressEvent;
        protected Action<string> _onDeleteAppEvent;

        /// <summary>
        /// This reads `_appData` directly, so it throws if accessed before a subclass has stored
        /// the data.
        /// </summary>
        public string Id => _appData.Id;

        public abstract UniTask Func_Initialize(AppData appData, OnAppStateEvent onAppStateEvent, OnAppProgressEvent onAppProgressEvent, Action<string> onDeleteAppEvent);
        public abstract void Func_OnDespawn();
        public abstract void Func_OnSpawn();
        public abstract void Func_UpdateAppState();
        public abstract void OnPointerEnter(PointerEventData eventData);
        public abstract void OnPointerExit(PointerEventData eventData);

        /// <summary>
        /// A hidden item keeps its GameObject active but becomes invisible and stops receiving
        /// pointer raycasts. It is virtual so subclasses can add their own steps.
        /// </summary>
        public virtual void Func_SetActive(bool active)
        {
            _canvasGroup.alpha = active ? 1f : 0f;
            _canvasGroup.blocksRaycasts = active;
            //  layout의 ignoreLayout조절을 통해 필터링된 UI는 active시에도 자리 차지를 막음.
            _layoutElement.ignoreLayout = !active;
        }
    }
}
