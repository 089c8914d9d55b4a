/*
 * Renders discovery data into the UI. Related products and use cases are rebuilt as pooled item
 * instances under their parent transforms. Ads are routed by group to a fixed set of pre-placed ad
 * items. Each rebuild first returns the previously created items to GP_PoolManager, and the
 * created lists record what must be released on the next update.
 */
using System.Collections.Generic;
using System.Linq;
using Allavex.Framework.Core;
using Allavex.Framework.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_DiscoveryView : GP_View
    {
        [Header("- Related Product")]
        [SerializeField] private RectTransform _relatedProductParent;
        [SerializeField] private GP_RelatedProductItem _relatedProductItemPrefab;
        
        [Header("- Use Cases")]
        [SerializeField] private RectTransform _useCasesParent;
        [SerializeField] private GP_UseCasesItem _useCasesItemPrefab;

        /// <summary>
        /// These lists hold only the pooled instances this view fetched, so a clear returns exactly
        /// those and no others.
        /// </summary>
        private List<GP_RelatedProductItem> _createdRelatedProductItems = new List<GP_RelatedProductItem>();
        private List<GP_UseCasesItem> _createdUseCasesItems = new List<GP_UseCasesItem>();

        [Header("- Ads")]
        [SerializeField] private List<GP_AdsItem> _adsItems = new List<GP_AdsItem>();


        public override void Func_InitializeView()
        {
        }

        public void Func_UpdateRelatedProducts(RelatedProductData[] datas)
        {
            // Release runs before the visibility check, so when the parent is inactive the old
            // items are still returned and the section stays empty.
            Func_ClearItems<GP_RelatedProductItem>(_createdRelatedProductItems);

            if (!_relatedProductParent.gameObject.activeInHierarchy)
                return;

            foreach (var data in datas)
            {
                var item = GP_PoolManager.Instance.Func_Get<GP_RelatedProductItem>(_relatedProductItemPrefab, _relatedProductParent);
                // Appending as last sibling keeps item order equal to the order of datas. Scale is
                // forced to one whatever the pooled object had.
                item.transform.SetAsLastSibling();
                item.transform.localScale = Vector3.one;
                item.Func_Initialize(data);

                _createdRelatedProductItems.Add(item);
            }
        }

        public void Func_UpdateUseCases(UseCasesData[] datas)
        {
            Func_ClearItems<GP_UseCasesItem>(_createdUseCasesItems);

            if (!_useCasesParent.gameObject.activeInHierarchy)
                return;

            foreach (var data in datas)
            {
                var item = GP_PoolManager.Instance.Func_Get<GP_UseCasesItem>(_useCasesItemPrefab, _useCasesParent);
                item.transform.SetAsLastSibling();
                item.transform.localScale = Vector3.one;
                item.Func_Initialize(data);

                _createdUseCasesItems.Add(item);
            }
        }

        public void Func_UpdateAds(AdsData[] datas)
        {
            foreach (var adItem in _adsItems)
            {
                if (adItem != null && !string.IsNullOrEmpty(adItem.AdGroup))
                {
                    // Each ad item takes only the entries whose Group equals its AdGroup. For
                    // example, with groups A, A, B, an item with AdGroup A receives two entries.
                    // An item whose group matches nothing keeps its current content.
                    var items = datas.Where(d => d.Group == adItem.AdGroup).ToArray();

                    if (items.Length > 0)
                        adItem.Func_Initialize(items);
                }
            }
        }

        private void Func_ClearItems<T>(List<T> list) where T : Component
        {
            foreach (var item in list)
                GP_PoolManager.Instance.Func_Release<T>(item);

            list.Clear();
        }
    } 
}
