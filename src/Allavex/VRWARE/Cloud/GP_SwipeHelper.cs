/*
 * A MonoBehaviour that can be attached to a GameObject but has no behavior.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud
{
    public class GP_SwipeHelper : MonoBehaviour
   {
   }
}
