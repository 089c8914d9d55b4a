/*
 * Copies a palette color into the underlay color of a TextMeshPro text's material. Awake
 * subscribes to the color synchronizer's change event, and Start applies the currently active
 * palette color once, so the underlay is right before any change fires.
 */
using TMPro;
using UnityEngine;
using uPalette.Runtime.Core;
using uPalette.Runtime.Core.Synchronizer.Color;
using uPalette.Runtime.Foundation.TinyRx.ObservableProperty;

namespace Allavex.Framework.uPalette
{
    [RequireComponent(typeof(TMP_Text), typeof(ColorSynchronizeEvent))]
    public class GP_TMPUnderlayColorSync : MonoBehaviour
    {
        [SerializeField] private TMP_Text tmpText;
        [SerializeField] private ColorSynchronizeEvent colorSynchronizeEvent;
        
        /// <summary>
        /// Only Start reads and sets this flag; the change handler leaves it untouched, so Start
        /// always performs its initial push.
        /// </summary>
        private bool isInitialized;
        
        private void Awake()
        {
            colorSynchronizeEvent.ValueChanged.AddListener(Func_OnValueChanged);
        }
        
        private void Start()
        {
            if (isInitialized == false)
            {
                IReadOnlyObservableProperty<Color> activeColor = PaletteStore.Instance.ColorPalette.GetActiveValue(colorSynchronizeEvent.EntryId.Value);
        
                Func_OnValueChanged(activeColor.Value);
                
                isInitialized = true;
            }
        }

        public void Func_OnValueChanged(Color color)
        {
            // Writes to fontSharedMaterial, the material shared between texts, so other texts
            // using that same material also show the new underlay color.
            tmpText.fontSharedMaterial.SetColor("_UnderlayColor", color);
        }
    }
}
