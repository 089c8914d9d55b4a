/*
 * Turns a toggle into a filter trigger: whenever the toggle becomes on, its
 * `GP_JsonFilterSettings` is passed to `toggleEvent`. If the toggle is already on in Awake, the
 * event fires once immediately, so the initial selection is applied without a value change.
 */
using Allavex.Framework.Core.DataFiltering;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_AppCategoryJsonFilterEvent : MonoBehaviour
    {
        [SerializeField] private Toggle target;
        [SerializeField] private GP_JsonFilterSettings jsonFilterSettings;
        [SerializeField] private UnityEvent<GP_JsonFilterSettings> toggleEvent;

        private void Awake()
        {
            if (target != null)
            {
                target.onValueChanged.AddListener(isOn =>
                {                    
                    // Turning the toggle off raises nothing. Another filter's activation has to
                    // replace these settings.
                    if (isOn)
                    {
                        toggleEvent?.Invoke(jsonFilterSettings);
                    }                    
                });
            }

            if (target != null && target.isOn)
            {
                 toggleEvent?.Invoke(jsonFilterSettings);
            }
        }
    }
}
