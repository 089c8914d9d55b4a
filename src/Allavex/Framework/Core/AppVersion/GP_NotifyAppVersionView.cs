/*
 * Keeps one persistent version notice view across scene loads; a copy initialized while another
 * exists destroys itself, and the kept one stops its canvas from blocking raycasts so input
 * reaches UI beneath.
 */
using Allavex.Framework.Core.UI;
using UnityEngine;

namespace Allavex.Framework.Core.AppVersion
{
    public class GP_NotifyAppVersionView : GP_View
    {
        private static GP_NotifyAppVersionView _instance; 
        
        [SerializeField] private GameObject _internalVersionUI;
        [SerializeField] private GameObject _closedVersionUI;

        public override void Func_InitializeView()
        {
            // 동일한 오브젝트 제거
            if (_instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
                viewRootCanvasGroup.blocksRaycasts = false;
                DontDestroyOnLoad(this.gameObject);
            }
        }
    }
}
