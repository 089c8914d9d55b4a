/*
 * Invokes the Inspector-assigned UnityEvent that matches the app version fixed at compile time,
 * letting scene objects react per build type.
 */
using Allavex.Framework.Core.AppVersion;
using UnityEngine;
using UnityEngine.Events;

namespace Allavex.Framework.AppVersion
{
    public class GP_AppVersionUnityEvent : MonoBehaviour
    {
        [SerializeField] private UnityEvent _productionEvent;
        [SerializeField] private UnityEvent _internalEvent;
        [SerializeField] private UnityEvent _closedEvent;
        [SerializeField] private UnityEvent _unknownEvent;
        
        /// <summary>
        /// Runs on every enable, so toggling the object fires the matching event again; an event
        /// left unassigned is skipped rather than throwing.
        /// </summary>
        private void OnEnable()
        {
            switch (GP_BuildInfo.AppVersion)
            {
                case Allavex.Framework.Core.AppVersion.AppVersion.Production:
                    _productionEvent?.Invoke();
                    break;
                
                case Allavex.Framework.Core.AppVersion.AppVersion.Internal:
                    _internalEvent?.Invoke();
                    break;
                
                case Allavex.Framework.Core.AppVersion.AppVersion.Closed:
                    _closedEvent?.Invoke();
                    break;
                
                // Unknown is the version when no APPVERSION_ compile symbol is defined.
                case Allavex.Framework.Core.AppVersion.AppVersion.Unknown:
                    _unknownEvent?.Invoke();
                    break;
            }
        }
    }
}
