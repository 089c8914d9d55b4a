/*
 * Holds the app catalog data received as JSON: AppInfoResponse wraps a list of AppInfo entries,
 * and each AppInfo maps snake_case JSON keys onto private fields that are exposed only through
 * read-only properties. Newtonsoft fills the private fields through their JsonProperty attributes,
 * while SerializeField lets Unity serialize the same fields. The JsonIgnore members carry state
 * the launcher fills in locally, and Func_SetLocalAppInfo lets a record be built without JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Newtonsoft.Json;

namespace Allavex.VRWARE.Cloud.Launcher
{
    [Serializable]
    public class AppInfoResponse
    {
        /// <summary>
        /// Filled from the JSON key "apps"; it stays null when that key is absent.
        /// </summary>
        public List<AppInfo> apps;
    }

    [Serializable]
    public class AppInfo
    {
        [JsonProperty("platform")] [SerializeField]
        private string platform;

        [JsonProperty("app_name")] [SerializeField]
        private string appName;

        [JsonProperty("install_id")] [SerializeField]
        private string installId;

        [JsonProperty("app_file_name")] [SerializeField]
        private string appFileName;

        [JsonProperty("app_file_hash")] [SerializeField]
        private string appFileHash;

        [JsonProperty("app_version")] [SerializeField]
        private string appVersion;

        [JsonProperty("installer_url")] [SerializeField]
        private string installerUrl;

        [JsonProperty("installer_file_size")] [SerializeField]
        private long installerFileSize;

        [JsonProperty("installer_file_hash")] [SerializeField]
        private string installerFileHash;

        [JsonProperty("app_icon_url")] [SerializeField]
        private string appIconUrl;

        [JsonProperty("app_desc")] [SerializeField]
        private string appDesc;

        [JsonProperty("comming_soon")] [SerializeField]
        private bool commingSoon;

        [JsonProperty("is_install")] [SerializeField]
        private bool isInstall;

        [JsonProperty("publisher")] [SerializeField]
        private string publisher;

        /// <summary>
        /// Unlike the fields above it has no SerializeField, so Unity's serializer skips it and
        /// only the JSON deserializer sets it.
        /// </summary>
        [JsonProperty("app_color_hex")]
        private string appColorHex;

        /// <summary>
        /// JsonIgnore keeps these local-state members out of both reading and writing JSON, so
        /// server data never overwrites them.
        /// </summary>
        [JsonIgnore]
        public AppState LocalAppState;

        [JsonIgnore]
        public string LocalAppFilePath;

        [JsonIgnore]
        public string LocalUninstallFilePath;

        /// <summary>
        /// Overwrites only these four fields; every other field keeps what it already held, which
        /// is the default value on a new instance.
        /// </summary>
        public void Func_SetLocalAppInfo(string appName, string installId, string appFileName, string appIconUrl)
        {
            this.appName = appName;
            this.installId = installId;
            this.appFileName = appFileName;
            this.appIconUrl = appIconUrl;
        }

        [JsonIgnore]
        public byte[] LocalIconDatas;

        public string Platform => platform;
        public string AppName => appName;
        public string InstallId => installId;
        public string AppFileName => appFileName;
        public string AppFileHash => appFileHash;
        public string AppVersion => appVersion;
        public string InstallerUrl => installerUrl;
        public long InstallerFileSize => installerFileSize;
        public string InstallerFileHash => installerFileHash;
        public string AppIconUrl => appIconUrl;
        public string AppDesc => appDesc;
        public bool CommingSoon => commingSoon;
        public bool IsInstall => isInstall;
        public string Publisher => publisher;
        public string AppColorHex => appColorHex;
    }
}
