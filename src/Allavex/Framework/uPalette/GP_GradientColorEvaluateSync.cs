/*
 * Keeps a UI graphic's color equal to one sampled point of a palette gradient. Awake subscribes to
 * the gradient synchronizer's change event. Start then pushes the currently active gradient once,
 * unless a change event already arrived first, which the shared isInitialized flag records.
 */
using UnityEngine;
using UnityEngine.UI;
using uPalette.Runtime.Core;
using uPalette.Runtime.Core.Synchronizer.Gradient;
using uPalette.Runtime.Foundation.TinyRx.ObservableProperty;

namespace Allavex.Framework.uPalette
{
    /// <summary>
    /// PaletteStore의 actives gradient의 Evaluate 값을 Graphic의 Color에 넣는 역할을 수행
    /// </summary>
    [RequireComponent(typeof(GradientSynchronizeEvent))]
    public class GP_GradientColorEvaluateSync : MonoBehaviour
    {
        [SerializeField] private MaskableGraphic target;
        [SerializeField] private GradientSynchronizeEvent gradientSynchronizeEvent;

        /// <summary>
        /// 0 samples the gradient's start and 1 its end; for example 0.5 gives the color at the
        /// midpoint.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float evaluate;

        /// <summary>
        /// Set by either Start or the change handler, so the initial push in Start is skipped once
        /// a real value has been applied.
        /// </summary>
        private bool isInitialized;
        
        private void Awake()
        {
            // Subscribing in Awake, which runs before Start, lets changes raised during startup
            // already reach the graphic.
            gradientSynchronizeEvent.ValueChanged.AddListener(Func_OnChangedGradient);
        }
        
        private void Start()
        {
            if (isInitialized == false)
            {
                IReadOnlyObservableProperty<Gradient> activeGradient = PaletteStore.Instance.GradientPalette.GetActiveValue(gradientSynchronizeEvent.EntryId.Value);
        
                Func_OnChangedGradient(activeGradient.Value);
                
                isInitialized = true;
            }
        }
        
        private void Func_OnChangedGradient(Gradient gradient)
        {
            Color evaluatedColor = gradient.Evaluate(evaluate);
            
            target.color = evaluatedColor;
            
            if (isInitialized == false)
            {
                isInitialized = true;
            }
        }
    }
}
