/*
 * Connects three response events to the discovery view, forwarding each event's Data array
 * unchanged to the matching view update method. Listeners are registered in Awake and cleared in
 * OnDestroy, so results reach the view only while this component is alive.
 */
using Allavex.Framework.Core;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_DiscoveryController : MonoBehaviour
    {
        [SerializeField] private GP_DiscoveryView      _view;
        [SerializeField] private GP_RelatedProductResponseEvent _relatedProductResponseEvent;
        [SerializeField] private GP_UseCasesResponseEvent       _useCasesResponseEvent;
        [SerializeField] private GP_AdsResponseEvent            _adsResponseEvent;

        private void Awake()
        {
            // The view itself handles whatever array arrives, including an empty one, which simply
            // leaves that section with no items.
            _relatedProductResponseEvent.Func_RegisterListener((res) => _view.Func_UpdateRelatedProducts(res.Data));
            _useCasesResponseEvent.Func_RegisterListener((res)       => _view.Func_UpdateUseCases(res.Data));
            _adsResponseEvent.Func_RegisterListener((res)            => _view.Func_UpdateAds(res.Data));
        }

        private void OnDestroy()
        {
            _relatedProductResponseEvent.Func_ClearAllListeners();
            _useCasesResponseEvent.Func_ClearAllListeners();
            _adsResponseEvent.Func_ClearAllListeners();
        }
    }

}
