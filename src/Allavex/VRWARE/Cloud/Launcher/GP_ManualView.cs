/*
 * Rebuilds the manual list as pooled GP_ManualsItem instances, one per ManualsData entry in array
 * order. Each item receives the OnOpenManual delegate, so a click reaches whoever subscribed to
 * the view.
 */
using System.Collections.Generic;
using Allavex.Framework.Core;
using Allavex.Framework.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_ManualView : GP_View
    {
        [Header("- Manuals")]
        [SerializeField] private RectTransform _manualsParent;
        [SerializeField] private GP_ManualsItem _manualsItemPrefab;

        private List<GP_ManualsItem> _createdManualsItems = new List<GP_ManualsItem>();

        /// <summary>
        /// Each item receives this field's value at build time. Subscribers added after
        /// Func_UpdateManuals runs are therefore not reached by items already built.
        /// </summary>
        public System.Action<string> OnOpenManual;


        public override void Func_InitializeView()
        {
        }

        public void Func_UpdateManuals(ManualsData[] datas)
        {
            // Old items return to the pool even when the list is hidden, leaving it empty until an
            // update arrives while it is visible.
            Func_ClearItems<GP_ManualsItem>(_createdManualsItems);

            if (!_manualsParent.gameObject.activeInHierarchy)
                return;

            foreach (var data in datas)
            {
                var item = GP_PoolManager.Instance.Func_Get<GP_ManualsItem>(_manualsItemPrefab, _manualsParent);
                item.transform.SetAsLastSibling();
                item.transform.localScale = Vector3.one;
                item.Func_Initialize(data, OnOpenManual);

                _createdManualsItems.Add(item);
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
