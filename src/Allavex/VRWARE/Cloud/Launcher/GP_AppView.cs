/*
 * Draws launcher app lists from AppData. Func_ClearAndDrawAppList returns earlier items to the
 * pool, runs each active list's JSON filter over the serialized data, and fills that list with
 * pooled items for the matching app_id values. Each item's callbacks are forwarded to this view's
 * events, so a subscriber handles installs, progress, web links, QR codes, specs and descriptions.
 * Cloud-list items can later be shown or hidden by a category filter or a set of ids, and single
 * items are refreshed by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allavex.Framework.Core;
using Allavex.Framework.Core.DataFiltering;
using Allavex.Framework.Core.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppView : GP_View
    {
        /// <summary>
        /// One on-screen list: where its items go, which prefab they use, the filter that picks
        /// their apps, and fixed transforms that are kept after the generated items.
        /// </summary>
        [Serializable]
        private class AppListInfo
        {
            public RectTransform parent;
            public GP_AppDataBaseItem prefab;
            public GP_JsonFilterSettings filterSettings;
            public RectTransform[] specialItems;
        }

        [SerializeField] private List<AppListInfo> _appListInfos = new List<AppListInfo>();

        [SerializeField] private RectTransform _installedOrRecentlyUsedAppsParent;
        [SerializeField] private GP_AppDataBaseItem _installedOrRecentlyUsedAppItemPrefab;

        [SerializeField] private RectTransform _installedAppListParent;
        [SerializeField] private RectTransform _vrwareCloudAppListParent;

        /// <summary>
        /// id, state
        /// </summary>
        public event Action<string, AppState> OnAppActionRequested;

        /// <summary>
        /// id, progress
        /// </summary>
        public event Action<string, AppProgress> OnAppProgressActionRequested;

        /// <summary>
        /// url, data
        /// </summary>
        public event Action<string, AppData> OnOpenWebRequested;

        public event Action<AppData> OnAppSpecsRequested;

        /// <summary>
        /// qr, data, platform
        /// </summary>
        public event Action<string, AppData, RuntimePlatform> OnAppQRRequested;

        /// <summary>
        /// settings
        /// </summary>
        public event Action<GP_JsonFilterSettings> OnChangeCategoryRequested;
        
        public event Action<AppData> OnAppDescriptionRequested;

        /// <summary>
        /// Every item this view took from the pool, across all lists including recent apps. Used
        /// for clearing and for id lookups.
        /// </summary>
        private List<GP_AppDataBaseItem> _createdAppInfoItems = new List<GP_AppDataBaseItem>();

        public override void Func_InitializeView()
        {
        }

        /// <summary>
        /// Clears first, so a null or empty array leaves every list empty. Lists whose parent is
        /// inactive in the hierarchy, or that have no filter, are skipped. The category filter runs
        /// last.
        /// </summary>
        public void Func_ClearAndDrawAppList(AppData[] readyToDrawDatas, GP_JsonFilterSettings categoryFilter)
        {
            Func_ClearCreatedItems();
            if (readyToDrawDatas == null || readyToDrawDatas.Length == 0) return;

            // Serialized once and reused by every list's filter.
            string json = JsonConvert.SerializeObject(readyToDrawDatas);

            foreach (var info in _appListInfos)
            {
                if (!info.parent.gameObject.activeInHierarchy || info.filterSettings == null) continue;

                var filterResult = info.filterSettings.Func_ExecuteFilter(json);
                if (filterResult == null) continue;

                // Only a List<JToken> result creates items. Any other result type leaves that list
                // empty.
                if (filterResult is List<JToken> tokenList)
                {
                    // Ids are read from each token's app_id, and tokens without one or with an
                    // empty value are dropped. Example: tokens with app_id "a" and "b" select the
                    // AppData whose Id is "a" or "b".
                    var filterIds = tokenList.Select(token => token["app_id"]?.Value<string>()).Where(id => !string.IsNullOrEmpty(id)).ToArray();
                    // Items follow the order of readyToDrawDatas, not the order of the filter
                    // result. An id that appears twice still gives one item per matching AppData.
                    foreach (var appData in readyToDrawDatas.Where(appData => filterIds.Contains(appData.Id)))
                    {
                        var item = GP_MonoSingleton<GP_PoolManager>.Instance.Func_Get(info.prefab, info.parent);
                        item.transform.SetAsLastSibling();
                        item.transform.localScale = Vector3.one;

                        // The third callback reports an uninstall as AppState.Uninstalling through
                        // OnAppActionRequested.
                        item.Func_Initialize(
                            appData,
                            (id, state) => OnAppActionRequested?.Invoke(id, state),
                            (id, prog) => OnAppProgressActionRequested?.Invoke(id, prog),
                            (id) => OnAppActionRequested?.Invoke(id, AppState.Uninstalling)
                        );

                        Func_BindSpecialEvents(item);
                        _createdAppInfoItems.Add(item);
                    }
                }
                
                // 스페셜 아이템 끌어올리기
                if (info.specialItems != null)
                {
                    foreach (var special in info.specialItems)
                    {
                        // Moving each special transform last keeps it after the generated items in
                        // sibling order.
                        special.transform.SetAsLastSibling();
                    }
                }
            }
            
            Func_ApplyCategoryFilter(readyToDrawDatas, categoryFilter);
        }

        /// <summary>
        /// With a null filter, visibility is left unchanged. Otherwise each cloud-list item is
        /// hidden, then shown again only if its own AppData, serialized alone, gives a non-null
        /// filter result. Items with no matching AppData stay hidden.
        /// </summary>
        private void Func_ApplyCategoryFilter(AppData[] appDatas, GP_JsonFilterSettings filter)
        {
            if (filter == null)
            {
                return;
            }
            
            foreach (var item in _createdAppInfoItems.Where(i => i.transform.parent == _vrwareCloudAppListParent))
            {
                item.Func_SetActive(false);

                var appData = appDatas.FirstOrDefault(d => d.Id == item.Id);
                if (appData == null) continue;

                var json = JsonConvert.SerializeObject(appData);
                var result = filter.Func_ExecuteFilter(json);
                if (result != null)
                {
                    item.Func_SetActive(true);
                }
            }
        }

        /// <summary>
        /// Does nothing while the recent-apps parent is inactive. Items are added without clearing,
        /// and earlier ones go back to the pool at the next Func_ClearAndDrawAppList.
        /// </summary>
        public void Func_UpdateRecentAppsList(AppData[] filteredRecentApps)
        {
            if (!_installedOrRecentlyUsedAppsParent.gameObject.activeInHierarchy)
            {
                return;
            }

            foreach (var data in filteredRecentApps)
            {
                var item = GP_MonoSingleton<GP_PoolManager>.Instance.Func_Get(_installedOrRecentlyUsedAppItemPrefab, _installedOrRecentlyUsedAppsParent);
                item.transform.SetAsLastSibling();
                item.transform.localScale = Vector3.one;

                item.Func_Initialize(
                    data,
                    (id, state) => OnAppActionRequested?.Invoke(id, state),
                    (id, prog) => OnAppProgressActionRequested?.Invoke(id, prog),
                    (id) => OnAppActionRequested?.Invoke(id, AppState.Uninstalling)
                );

                Func_BindSpecialEvents(item);
                _createdAppInfoItems.Add(item);
            }
        }

        /// <summary>
        /// Only these four item types get the extra web, QR, specs and description hooks. Any other
        /// type keeps just the callbacks given to Func_Initialize.
        /// </summary>
        private void Func_BindSpecialEvents(GP_AppDataBaseItem item)
        {
            switch (item)
            {
                case GP_AppDataSmallShortcutItem s:
                    s.OnOpenWebEvent = (url, data) => OnOpenWebRequested?.Invoke(url, data);
                    break;
                case GP_AppDataCardItem c:
                    c.OnOpenWebEvent = (url, data) => OnOpenWebRequested?.Invoke(url, data);
                    c.OnSelectAppQRCodeEvent = (qr, data, plat) => OnAppQRRequested?.Invoke(qr, data, plat);
                    c.OnDescriptionEvent = (data) => OnAppDescriptionRequested?.Invoke(data);
                    break;
                case GP_AppDataBigCardItem b:
                    b.OnOpenWebEvent = (url, data) => OnOpenWebRequested?.Invoke(url, data);
                    b.OnSelectAppSpecsEvent = (data) => OnAppSpecsRequested?.Invoke(data);
                    b.OnSelectAppQRCodeEvent = (qr, data, plat) => OnAppQRRequested?.Invoke(qr, data, plat);
                    break;
                case GP_AppDataShortcutItem h:
                    h.OnOpenWebEvent = (url, data) => OnOpenWebRequested?.Invoke(url, data);
                    break;
            }
        }

        /// <summary>
        /// Refreshes every item with this id, so an app shown in several lists is updated in all of
        /// them.
        /// </summary>
        public void Func_UpdateAppItemState(string id)
        {
            // 특정 id의 아이템만 찾아서 갱신
            foreach (var item in _createdAppInfoItems.Where(i => i.Id == id))
            {
                item.Func_UpdateAppState();
            }
        }

        public void Func_UpdateAppProgress(AppData appData, float progress)
        {
            // Find returns only the first item with this id, and progress is reported only if that
            // item implements IProgress<float>.
            var target = _createdAppInfoItems.Find(item => item.Id == appData.Id);
            if (target is IProgress<float> progressTarget)
            {
                progressTarget.Report(progress);
            }
        }

        /// <summary>
        /// Releases every tracked item to the pool, whichever list it is in, then empties the
        /// tracking list.
        /// </summary>
        private void Func_ClearCreatedItems()
        {
            _createdAppInfoItems.ForEach(item => GP_MonoSingleton<GP_PoolManager>.Instance.Func_Release(item));
            _createdAppInfoItems.Clear();
        }

        /// <summary>
        /// Only items in the cloud list are affected. A null set shows all of them; otherwise only
        /// items whose Id is in the set stay active.
        /// </summary>
        public void Func_UpdateCategoryVisibility(HashSet<string> visibleAppIds)
        {
            // 클라우드(VRWare) 리스트만 대상으로 필터
            var cloudParent = _vrwareCloudAppListParent.transform;

            foreach (var item in _createdAppInfoItems)
            {
                if (item.transform.parent != cloudParent)
                    continue;

                if (visibleAppIds == null)
                {
                    item.Func_SetActive(true);
                }
                else
                {
                    bool visible = visibleAppIds.Contains(item.Id);
                    item.Func_SetActive(visible);
                }
            }
        }

        /// <summary>
        /// Only raises OnChangeCategoryRequested; any filtering is left to the subscriber.
        /// </summary>
        public void Func_OnChangeCategory(GP_JsonFilterSettings jsonFilter)
        {
            OnChangeCategoryRequested?.Invoke(jsonFilter);
        }
    }
}
