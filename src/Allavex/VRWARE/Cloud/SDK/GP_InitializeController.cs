/*
 * Startup component. If the process was launched with the "-vrware-cloud-get-appinfo" argument,
 * Awake writes the configured app id through GP_LaunchAppCommand and requests quit. Otherwise
 * Start loads the scene set in _initializedLoadScene by name.
 */
using System;
using System.Runtime.CompilerServices;
using Allavex.VRWARE.Cloud.Core;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Allavex.VRWARE.Cloud.SDK
{
    public class GP_InitializeController : MonoBehaviour
    {
        [SerializeField]private GP_AppInfo _appInfo;
        [SerializeField]private SceneReference _initializedLoadScene;

        private void Awake()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            // Matches only a whole argument equal to the flag; IndexOf returns -1 when it is
            // absent.
            if (Array.IndexOf(commandLineArgs, "-vrware-cloud-get-appinfo") > -1)
            {
                GP_LaunchAppCommand.Func_WriteAppInfo(_appInfo.AppId);
                Application.Quit();
            }
        }

        /// <summary>
        /// Virtual, so subclasses can replace or extend the scene load.
        /// </summary>
        protected virtual void Start()
        {
            SceneManager.LoadScene(_initializedLoadScene.Name);
        }
    }
}
