/*
 * Asset holding one platform's build metadata (target platform, platform name, build count and
 * build date), with the last three kept in shared variable assets.
 */
using Allavex.Framework.Core.Variables;
using UnityEngine;
using UnityEngine.Serialization;

namespace Allavex.Framework.Core.BuildSystem
{
    /// <summary>
    /// 빌드 정보 Create Object
    /// </summary>
    [CreateAssetMenu(fileName = "GP_BuildInfo", menuName = "Allavex/ScriptableObject/System/GP_BuildInfo")]
    public class GP_BuildInfo : ScriptableObject
    {
        [Header("- 빌드 타겟")]
        [SerializeField] private RuntimePlatform platform;
        [Header("- 빌드 플랫폼")]
        [SerializeField] private GP_StringVariable buildPlatform;
        [Header("- 빌드 버전(횟수)")]
        [SerializeField] private GP_IntVariable buildVersion;
        [Header("- 빌드 날짜")]
        [SerializeField] private GP_StringVariable buildDate;

        /// <summary>
        /// These read runtimeValue of each variable asset, so results follow what those assets hold
        /// at runtime.
        /// </summary>
        public string BuildPlatform => buildPlatform.runtimeValue;
        public int BuildVersion => buildVersion.runtimeValue;
        public string BuildDate => buildDate.runtimeValue;
        public RuntimePlatform Platform => platform;
    }
}
