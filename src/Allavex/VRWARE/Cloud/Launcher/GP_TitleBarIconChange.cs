/*
 * Sets the window title-bar icon from the assigned texture at startup. This happens in player
 * builds only, never in the editor.
 */
using Allavex.Framework.Platforms.Windows;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_TitleBarIconChange : MonoBehaviour
    {
        [SerializeField]
        private Texture2D _iconTexture;

        private void Start()
        {
            if (!Application.isEditor)
            {
                GP_WindowsUtility.Func_SetIcon(_iconTexture);
            }
        }
    }
}
