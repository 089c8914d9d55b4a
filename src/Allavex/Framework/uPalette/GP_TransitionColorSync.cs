/*
 * Recolors a graphic from palette entries chosen by selection state, and is called by the
 * broadcast button and toggle. Func_OnTransition decides whether to recolor at all, optionally
 * deferring to a toggle color component on the same object while its toggle is on. Func_Transition
 * reads the active palette color for that state's entry and assigns it once; later palette edits
 * do not show until the next transition.
 */
using UnityEngine;
using UnityEngine.UI;
using uPalette.Runtime.Core;

namespace Allavex.Framework.uPalette
{
    [RequireComponent(typeof(MaskableGraphic))]
    public class GP_TransitionColorSync : MonoBehaviour
    {
        [SerializeField] private MaskableGraphic graphic;
        [SerializeField] private ColorEntryId normalColor;
        [SerializeField] private ColorEntryId highlightedColor;
        [SerializeField] private ColorEntryId pressedColor;
        [SerializeField] private ColorEntryId selectedColor;
        [SerializeField] private ColorEntryId disabledColor;

        [Tooltip("ToggleColorSync의 Target Toggle이 isOn True일 때 Transition 처리를 하지 않는다")]
        [SerializeField] private bool _notTransitionWhenToggleColorSync;
        
        /// <summary>
        /// Found lazily with GetComponent on first use when the option is set; it stays null if the
        /// object has no such component, so the lookup repeats on each later call.
        /// </summary>
        private GP_ToggleColorSync _cachedToggleColorSync = null;

        public void Func_OnTransition(SelectionState state)
        {
            if (_notTransitionWhenToggleColorSync)
            {
                if (_cachedToggleColorSync == null)
                {
                    _cachedToggleColorSync = gameObject.GetComponent<GP_ToggleColorSync>();
                }

                // Uses Unity's object-to-bool conversion; with no toggle component found, the
                // transition is applied as usual.
                if (_cachedToggleColorSync)
                {
                    // While the toggle is on, the on color set through GP_ToggleColorSync stays in
                    // place. For example, hovering a checked toggle changes nothing, while
                    // hovering an unchecked one applies the highlighted entry.
                    if (_cachedToggleColorSync.TargetToggleIsOn == false)
                    {
                        Func_Transition(state);
                    }
                }
                else
                {
                    Func_Transition(state);
                }
            }
            else
            {
                Func_Transition(state);
            }
        }

        /// <summary>
        /// Each state reads its own entry's active value from the palette store; an enum value
        /// outside the five cases leaves the color unchanged.
        /// </summary>
        private void Func_Transition(SelectionState state)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    graphic.color = PaletteStore.Instance.ColorPalette.GetActiveValue(normalColor.Value).Value;
                    break;
                case SelectionState.Highlighted:
                    graphic.color = PaletteStore.Instance.ColorPalette.GetActiveValue(highlightedColor.Value).Value;
                    break;
                case SelectionState.Pressed:
                    graphic.color = PaletteStore.Instance.ColorPalette.GetActiveValue(pressedColor.Value).Value;
                    break;
                case SelectionState.Selected:
                    graphic.color = PaletteStore.Instance.ColorPalette.GetActiveValue(selectedColor.Value).Value;
                    break;
                case SelectionState.Disabled:
                    graphic.color = PaletteStore.Instance.ColorPalette.GetActiveValue(disabledColor.Value).Value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors Selectable's selection states, so the broadcasters can convert one to the other
        /// case by case.
        /// </summary>
        public enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }
    }
}
