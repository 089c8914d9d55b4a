/*
 * Scene-wide text logger: Awake creates the buffer and registers the component as the static
 * instance, and each Func_ContentLog call appends a line and shows the whole log in a TMP label.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Allavex.VRWARE.Cloud
{
    public class GP_ContentDebug : MonoBehaviour
    {
        private static GP_ContentDebug _instance = null;
        
        public StringBuilder debugSb;
        public TMP_Text DebugText;
        
        public ScrollRect scrollRect;
        
        private void Awake()
        {
            debugSb = new StringBuilder();
            _instance = this;
        }

        /// <summary>
        /// Needs a GP_ContentDebug that has already run Awake, or _instance is null and this
        /// throws; each call re-renders the full accumulated buffer, not just the new line.
        /// </summary>
        public static void Func_ContentLog(string log)
        {
            _instance.debugSb.AppendLine(log);
            _instance.DebugText.text = _instance.debugSb.ToString();
        }
    }
}
