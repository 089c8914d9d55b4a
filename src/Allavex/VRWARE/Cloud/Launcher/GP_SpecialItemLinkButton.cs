/*
 * Opens the serialized URL through Application.OpenURL when the assigned button is clicked. The
 * listener is added in Awake and the same method is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_SpecialItemLinkButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private string _linkUrl;

        private void Awake()
        {
            _button.onClick.AddListener(Func_Link);
        }

        private void OnDestroy()
        {
            _button.onClick.RemoveListener(Func_Link);
        }

        private void Func_Link()
        {
            Application.OpenURL(_linkUrl);
        }
    }
}
