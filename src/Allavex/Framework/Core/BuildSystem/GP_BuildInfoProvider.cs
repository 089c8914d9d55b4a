/*
 * Lazily loads and caches the current platform's build info from the GlobalBuildSettings resource.
 */
using UnityEngine;

namespace Allavex.Framework.Core.BuildSystem
{
    public static class GP_BuildInfoProvider
    {
        private static GP_BuildInfo _cachedInfo;

        public static GP_BuildInfo Info
        {
            get
            {
                // A null result is not cached, so each access retries the load.
                if (_cachedInfo == null)
                    _cachedInfo = Resources.Load<GP_BuildSettings>("Build/GlobalBuildSettings")?.Func_GetCurrentInfo();

                return _cachedInfo;
            }
        }
    }
}
