/*
 * On Awake, makes a UI panel invisible by setting its CanvasGroup alpha to zero, using the
 * assigned group or one found on the same GameObject.
 */
using UnityEngine;

namespace Allavex.VRWARE.Cloud
{
    public class GP_TempMetatreeUIHideForPlay : MonoBehaviour
    {
        public CanvasGroup CanvasGroup;

        private void Awake()
        {
            if (CanvasGroup == null)
            {
                CanvasGroup = GetComponent<CanvasGroup>();
            }

            // If neither source yields a CanvasGroup, nothing changes; only alpha is set, so
            // interactable and raycast settings stay as they were.
            if (CanvasGroup != null)
            {
                CanvasGroup.alpha = 0;
            }
        }
    }
}
