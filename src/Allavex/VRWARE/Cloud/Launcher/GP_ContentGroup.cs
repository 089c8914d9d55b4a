/*
 * Shows or hides a content group to follow one toggle, using alpha, raycast blocking and layout
 * exclusion rather than deactivating the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    [RequireComponent(typeof(CanvasGroup), typeof(LayoutElement))]
    public class GP_ContentGroup : MonoBehaviour
    {
        [SerializeField, Header("- Toggle")] private Toggle _target;
        [SerializeField, Header("- Content Group")] private CanvasGroup _canvasGroup;
        [SerializeField] private LayoutElement _layoutElement;
        
        private void Awake()
        {
            if (_target != null)
                _target.onValueChanged.AddListener(Func_OnToggle);
        }

        private void Start()
        {
            // Applies the toggle's initial state once, since onValueChanged fires only on later
            // changes.
            Func_OnToggle(_target.isOn);
        }

        private void OnDestroy()
        {
            // Removing the listener on destroy stops the toggle from calling into a destroyed
            // group.
            if (_target != null)
                _target.onValueChanged.RemoveListener(Func_OnToggle);
        }

        private void Func_OnToggle(bool isOn)
        {
            if (isOn)
            {
                _canvasGroup.alpha = 1;
                _canvasGroup.blocksRaycasts = true;
                _layoutElement.ignoreLayout = false;
            }
            else
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.blocksRaycasts = false;
                _layoutElement.ignoreLayout = true;
            }
        }

        private void OnValidate()
        {
            // Fills both references from this object in the editor; RequireComponent guarantees
            // these components exist.
            _canvasGroup = GetComponent<CanvasGroup>();
            _layoutElement = GetComponent<LayoutElement>();
        }
    }
}
