/*
 * Switches a graphic's palette entry between two colors according to a toggle's on state: the
 * listener added in Awake hands the matching entry id to the color synchronizer on each change.
 */
using UnityEngine;
using UnityEngine.UI;
using uPalette.Runtime.Core;
using uPalette.Runtime.Core.Synchronizer.Color;

namespace Allavex.Framework.uPalette
{
    public class GP_ToggleColorSync : MonoBehaviour
    {
        [SerializeField] private Toggle targetToggle;
        [SerializeField] private MaskableGraphic graphic;
        [SerializeField] private ColorEntryId trueColor;
        [SerializeField] private ColorEntryId falseColor;
        [SerializeField] private GraphicColorSynchronizer colorSynchronizer;

        /// <summary>
        /// GP_TransitionColorSync reads this to decide whether to skip state colors while the
        /// toggle is on.
        /// </summary>
        public bool TargetToggleIsOn => targetToggle.isOn;
        
        private void Awake()
        {
            targetToggle.onValueChanged.AddListener(Func_OnValueChanged);
            // Applies the current state once, since onValueChanged fires only on later changes.
            Func_OnValueChanged(targetToggle.isOn);
        }

        private void Func_OnValueChanged(bool isOn)
        {
            if (isOn)
            {
                colorSynchronizer.SetEntryId(trueColor.Value);
            }
            else
            {
                colorSynchronizer.SetEntryId(falseColor.Value);
            }
        }
    }
}
