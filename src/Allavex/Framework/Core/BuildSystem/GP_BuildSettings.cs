/*
 * Asset mapping each supported platform to its GP_BuildInfo; GP_BuildInfoProvider calls
 * Func_GetCurrentInfo to pick the entry for the running platform.
 */
using UnityEngine;

namespace Allavex.Framework.Core.BuildSystem
{
    public class GP_BuildSettings : ScriptableObject
    {
        [SerializeField] private GP_BuildInfo windowsBuildInfo;
        [SerializeField] private GP_BuildInfo androidBuildInfo;
        [SerializeField] private GP_BuildInfo iosBuildInfo;
        [SerializeField] private GP_BuildInfo webGLBuildInfo;
        
        public GP_BuildInfo Func_GetCurrentInfo()
        {
            // Only Windows, Android, iOS and WebGL players have entries; any other platform yields
            // null.
            return GP_Utility.Platform(true) switch
            {
                RuntimePlatform.WindowsPlayer => windowsBuildInfo,
                RuntimePlatform.Android => androidBuildInfo,
                RuntimePlatform.IPhonePlayer => iosBuildInfo,
                RuntimePlatform.WebGLPlayer => webGLBuildInfo,
                _ => null
            };
        }
    }
}
