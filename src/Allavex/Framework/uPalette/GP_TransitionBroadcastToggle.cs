/*
 * The Toggle counterpart of the broadcast button: on every visual state change it maps Unity's
 * selection state onto the transition color component's own enum, notifies each listed component,
 * then runs the usual Toggle transition.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Allavex.Framework.uPalette
{
    public class GP_TransitionBroadcastToggle : Toggle
    {
        protected override void DoStateTransition(SelectionState state, bool instant)
        {

            // Notification happens per entry in list order, and null entries are passed over.
            for (int i = 0; i < transitionColorSyncs.Count; i++)
            {
                if (transitionColorSyncs[i] == null)
                {
                    continue;
                }

                switch (state)
                {
                    case SelectionState.Normal:
                        transitionColorSyncs[i].Func_OnTransition(GP_TransitionColorSync.SelectionState.Normal);
                        break;
                    case SelectionState.Highlighted:
                        transitionColorSyncs[i].Func_OnTransition(GP_TransitionColorSync.SelectionState.Highlighted);
                        break;
                    case SelectionState.Pressed:
                        transitionColorSyncs[i].Func_OnTransition(GP_TransitionColorSync.SelectionState.Pressed);
                        break;
                    case SelectionState.Selected:
                        transitionColorSyncs[i].Func_OnTransition(GP_TransitionColorSync.SelectionState.Selected);
                        break;
                    case SelectionState.Disabled:
                        transitionColorSyncs[i].Func_OnTransition(GP_TransitionColorSync.SelectionState.Disabled);
                        break;
                }
            }

            // Calling the base afterward keeps the toggle's own configured transition working
            // alongside the palette colors.
            base.DoStateTransition(state, instant);
        }

        /// <summary>
        /// Filled in the Inspector with the components whose graphics follow this toggle's states.
        /// </summary>
        [UnityEngine.SerializeField] private List<GP_TransitionColorSync> transitionColorSyncs = new List<GP_TransitionColorSync>();
    }
}
