/*
 * Passes manual lists from the response event to the manual view. When the view asks to open a
 * manual, the URL is launched with Application.OpenURL if GP_Utility.IsWebUrl accepts it;
 * otherwise a message is only logged.
 */
using Allavex.Framework.Core;
using Allavex.Framework.Core.UI;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_ManualController : MonoBehaviour
    {
        [SerializeField] private GP_ManualView _view;
        [SerializeField] private GP_ManualsResponseEvent _manualsResponseEvent;

        private void Awake()
        {
            _manualsResponseEvent.Func_RegisterListener((res) => _view.Func_UpdateManuals(res.Data));
            _view.OnOpenManual += Func_OpenManual;
        }

        private void OnDestroy()
        {
            _manualsResponseEvent.Func_ClearAllListeners();
            _view.OnOpenManual -= Func_OpenManual;
        }

        private void Func_OpenManual(string url)
        {
            // Strings the check rejects are never handed to Application.OpenURL.
            if (GP_Utility.IsWebUrl(url))
            {
                Application.OpenURL(url);
            }
            else
            {
                Debug.Log("URL이 아님");
            }
        }
    }
}
