/*
 * Holds the JSON models the launcher gets from its service. Newtonsoft fills the private fields
 * through their JsonProperty names, and read-only getters expose them. Raw strings are converted
 * only when read: platform and registry hive names need an exact match and throw
 * NotSupportedException otherwise, while support type, status and related-product type fall back
 * to an Unknown member. Localized values sit in dictionaries keyed by locale code, and each getter
 * tries the selected Unity Localization locale, then en-US, then returns null. Hex colors are
 * parsed on first read and cached per instance.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    /// <summary>
    /// Catalog entry for one app: display data shared by all platforms, plus one AppDetailData per
    /// entry in platform_details.
    /// </summary>
    [Serializable]
    public class AppData
    {
        [Serializable]
        public class AppPermission
        {
            /// <summary>
            /// Group names are kept as sent. Nothing in this class checks membership against them.
            /// </summary>
            [JsonProperty("allowed_groups")]
            private string[] _allowedGroups = null;
            internal string[] AllowedGroups => _allowedGroups;
        }

        /// <summary>
        /// Per-platform part of an app entry. Its enum getters convert the raw platform, support
        /// type and status strings each time they are read, and nothing is cached.
        /// </summary>
        [Serializable]
        public class AppDetailData
        {
            [JsonProperty("platform")]
            private string _platform = null;
            [JsonProperty("support_type")]
            private string _supportType = null;
            [JsonProperty("status")]
            private string _status = null;
            [JsonProperty("web_content_url")]
            private string _webContentUrl = null;
            [JsonProperty("registry")]
            private AppRegistry _registry = null;
            [JsonProperty("execution")]
            private AppExecution _execution = null;
            [JsonProperty("installation")]
            private AppInstallation _installation = null;
            [JsonProperty("promotion")]
            private AppPromotion _promotion = null;

            /// <summary>
            /// Unlike the fields above, these have no JsonProperty name. They start at None,
            /// Unknown or null, and they are public and writable, so any holder of this object can
            /// update them.
            /// </summary>
            public AppState LocalAppState = AppState.None;
            public AppProgress LocalAppProgress = AppProgress.None;
            public CommandType LocalCommandType = CommandType.Unknown;
            public string LocalExecutionCommand = null;
            public string LocalUninstallFilePath = null;

            /// <summary>
            /// Matches the platform string exactly and case-sensitively: "Windows" gives
            /// WindowsPlayer, while "windows", null or any unlisted name throws
            /// NotSupportedException on every read, including reads made by
            /// CurrentPlatformDetailData.
            /// </summary>
            internal RuntimePlatform Platform
            {
                get
                {
                    switch (_platform)
                    {
                        case "Windows":
                            return RuntimePlatform.WindowsPlayer;
                        case "Web":
                            return RuntimePlatform.WebGLPlayer;
                        case "Android":
                            return RuntimePlatform.Android;
                        case "iOS":
                            return RuntimePlatform.IPhonePlayer;
                        case "macOS":
                            return RuntimePlatform.OSXPlayer;
                        // NOTE: Any platform that does not apply here will need to be processed separately.
                        default:
                            throw new NotSupportedException(_platform);
                    }
                }
            }
            /// <summary>
            /// Returns the raw string and never throws, unlike Platform.
            /// </summary>
            internal string PlatformValue => _platform;
            internal string SupportTypeValue => _supportType;
            /// <summary>
            /// Lowercases before matching, so "Managed" and "MANAGED" both give Managed, and any
            /// unlisted text gives Unknown. ToLower is called on _supportType directly, so a
            /// missing support_type throws NullReferenceException here.
            /// </summary>
            internal SupportType SupportType
            {
                get
                {
                    switch (_supportType.ToLower())
                    {
                        case "managed":
                            return SupportType.Managed;
                        case "external":
                            return SupportType.External;
                        default:
                            return SupportType.Unknown;
                    }
                }
            }
            internal string StatusValue => _status;
            /// <summary>
            /// Lowercases before matching, so "ComingSoon" and "comingsoon" both give ComingSoon,
            /// but "coming_soon" gives Unknown. Like SupportType, this getter needs a non-null
            /// status string.
            /// </summary>
            internal Status Status
            {
                get
                {
                    switch (_status.ToLower())
                    {
                        case "active":
                            return Status.Active;
                        case "comingsoon":
                            return Status.ComingSoon;
                        case "maintenance":
                            return Status.Maintenance;
                        case "deprecated":
                            return Status.Deprecated;
                        default:
                            return Status.Unknown;
                    }
                }
            }
            internal string WebContentUrl => _webContentUrl;
            internal AppRegistry Registry => _registry;
            internal AppExecution Execution => _execution;
            internal AppInstallation Installation => _installation;
            internal AppPromotion Promotion => _promotion;

            /// <summary>
            /// Windows registry data for the app: a hive name, a relative path, a key and a URI
            /// protocol. All are raw strings, and only Hive converts its value.
            /// </summary>
            [Serializable]
            internal class AppRegistry
            {
                [JsonProperty("hive")]
                private string _hive = null;
                [JsonProperty("relative_path")]
                private string _relativePath = null;
                [JsonProperty("key")]
                private string _key = null;
                [JsonProperty("uri_protocol")]
                private string _uriProtocol = null;

                /// <summary>
                /// Maps the hive name to Microsoft.Win32.RegistryHive with an exact, case-sensitive
                /// match. "HKEY_CURRENT_USER", lowercase names or null all throw
                /// NotSupportedException.
                /// </summary>
                internal RegistryHive Hive
                {
                    get
                    {
                        switch (_hive)
                        {
                            case "ClassesRoot":
                                return Microsoft.Win32.RegistryHive.ClassesRoot;
                            case "CurrentUser":
                                return Microsoft.Win32.RegistryHive.CurrentUser;
                            case "LocalMachine":
                                return Microsoft.Win32.RegistryHive.LocalMachine;
                            case "Users":
                                return Microsoft.Win32.RegistryHive.Users;
                            case "PerformanceData":
                                return Microsoft.Win32.RegistryHive.PerformanceData;
                            case "CurrentConfig":
                                return Microsoft.Win32.RegistryHive.CurrentConfig;
                            case "DynData":
                                return Microsoft.Win32.RegistryHive.DynData;
                            default:
                                throw new NotSupportedException(_hive);
                        }
                    }
                }
                internal string HiveValue => _hive;
                internal string RelativePath => _relativePath;
                internal string Key => _key;
                internal string UriProtocol => _uriProtocol;
            }

            /// <summary>
            /// File name, hash and version are exposed as unparsed strings. This class does no
            /// hashing or version comparison.
            /// </summary>
            [Serializable]
            internal class AppExecution
            {
                [JsonProperty("app_file_name")]
                private string _appFileName = null;
                [JsonProperty("app_file_hash")]
                private string _appFileHash = null;
                [JsonProperty("app_version")]
                private string _appVersion = null;

                internal string AppFileName => _appFileName;
                internal string AppFileHash => _appFileHash;
                internal string AppVersion => _appVersion;
            }

            [Serializable]
            internal class AppInstallation
            {
                [JsonProperty("installer_file_url")]
                private string _installerFileUrl = null;
                /// <summary>
                /// Declared as long so values past int's 2,147,483,647 fit. It stays 0 when
                /// installer_file_size is absent.
                /// </summary>
                [JsonProperty("installer_file_size")]
                private long _installerFileSize = 0;
                [JsonProperty("installer_file_hash")]
                private string _installerFileHash = null;
                [JsonProperty("store_path")]
                private string _storePath = null;
                [JsonProperty("download_page")]
                private string _downloadPage = null;

                internal string InstallerFileUrl => _installerFileUrl;
                internal long InstallerFileSize => _installerFileSize;
                internal string InstallerFileHash => _installerFileHash;
                internal string StorePath => _storePath;
                internal string DownloadPage => _downloadPage;
            }

            [Serializable]
            internal class AppPromotion
            {
                [JsonProperty("is_new")]
                private bool _isNew = false;
                [JsonProperty("is_updated")]
                private bool _isUpdated = false;
                [JsonProperty("is_popular")]
                private bool _isPopular = false;

                internal bool IsNew => _isNew;
                internal bool IsUpdated => _isUpdated;
                internal bool IsPopular => _isPopular;
            }
        }

        /// <summary>
        /// Used by LocalCommandType above. Unknown is the first member and so also the enum's
        /// default value.
        /// </summary>
        public enum CommandType
        {
            Unknown,

            /// <summary>App is executed through file path.</summary>
            FilePath,

            /// <summary>App is executed through the URI Protocol registered in window registry.</summary>
            UriProtocol,

            /// <summary>App is executed through url</summary>
            Url
        }
        /// <summary>
        /// Unknown is the zero value, and it is also what the Status getter returns for unlisted
        /// text.
        /// </summary>
        public enum Status
        {
            Unknown,

            /// <summary>Able to install and play.</summary>
            Active,

            /// <summary>Registered to the service, but it is still under development.</summary>
            ComingSoon,

            /// <summary>App Service or Game Server is under maintenance.</summary>
            Maintenance,

            /// <summary>The service has ended.</summary>
            Deprecated
        }

        /// <summary>
        /// Unknown is the zero value, and it is also what the SupportType getter returns for
        /// unlisted text.
        /// </summary>
        public enum SupportType
        {
            Unknown,

            /// <summary>The app is provided via a locally installed offline installer by the Cloud Launcher.</summary>
            Managed,

            /// <summary>The app is provided via URL for remote installation or execution.</summary>
            External
        }

        /// <summary>
        /// Func_OverrideAppInfoData never writes this field, so an override keeps the entry's
        /// identity.
        /// </summary>
        [JsonProperty("app_id")]
        private string _id = null;
        [JsonProperty("name")]
        private string _name = null;
        [JsonProperty("description")]
        private string _description = null;

        [JsonProperty("category")]
        private string[] _category = null;

        [JsonProperty("publisher")]
        private string _publisher = null;
        [JsonProperty("icon_url")]
        private string _iconUrl = null;

        [JsonProperty("thumb_path")]
        private string _thumbPath = null;
        [JsonProperty("color_hex")]
        private string _colorHex = null;
        [JsonProperty("app_detail_page")]
        private string _appDetailPage = null;

        [JsonProperty("permissions")]
        private AppPermission _permissions = null;
        /// <summary>
        /// Starts as an empty list, so when platform_details is absent CurrentPlatformDetailData
        /// has nothing to search and returns null.
        /// </summary>
        [JsonProperty("platform_details")]
        private List<AppDetailData> _platformDetails = new List<AppDetailData>();

        /// <summary>
        /// Lazy cache for ConvertedColorHex, where null means not parsed yet. NonSerialized marks
        /// it as not part of serialized data.
        /// </summary>
        [NonSerialized]
        private Color? _cachedConvertColorHex = null;

        internal string Id => _id;
        internal string Name => _name;
        internal string Description => _description;
        internal string[] Category => _category;
        internal string Publisher => _publisher;
        internal string IconUrl => _iconUrl;
        internal string ThumbPath => _thumbPath;
        internal string ColorHex => _colorHex;
        internal string AppDetailPage => _appDetailPage;
        internal AppPermission Permissions => _permissions;
        internal List<AppDetailData> PlatformDetails => _platformDetails;
        /// <summary>
        /// Parses _colorHex on first read and caches the result whether or not parsing succeeded,
        /// so later reads never parse again. For example, "#FF0000" gives opaque red on the first
        /// read, and every later read returns that cached color directly.
        /// </summary>
        internal Color ConvertedColorHex
        {
            get
            {
                if (_cachedConvertColorHex != null)
                {
                    return (Color)_cachedConvertColorHex;
                }

                var output = Color.clear;
                ColorUtility.TryParseHtmlString(_colorHex, out output);
                _cachedConvertColorHex = output;

                return (Color)_cachedConvertColorHex;
            }
        }
        /// <summary>
        /// Returns the first entry whose Platform equals GP_Utility.Platform(true), or null if none
        /// does. Each entry's Platform is converted during the search, so an entry with an
        /// unsupported platform string throws if it is reached before a match.
        /// </summary>
        internal AppDetailData CurrentPlatformDetailData
        {
            get
            {
                return _platformDetails.Find(detail => detail.Platform == Framework.Core.GP_Utility.Platform(true));
            }
        }

        /// <summary>
        /// Copies name, description, publisher, icon, thumbnail and color from another entry, and
        /// keeps this entry's Id, Category, AppDetailPage, Permissions and PlatformDetails. The
        /// argument must be non-null.
        /// </summary>
        public void Func_OverrideAppInfoData(AppData otherAppData)
        {
            _name = otherAppData.Name;
            _description = otherAppData.Description;

            _publisher = otherAppData.Publisher;
            _iconUrl = otherAppData.IconUrl;

            _thumbPath = otherAppData.ThumbPath;
            _colorHex = otherAppData.ColorHex;

            // Reparses only when a color is already cached, because an uncached color is parsed
            // from the new _colorHex on its first read anyway. Without this step a cached color
            // would keep the old value.
            if (_cachedConvertColorHex != null)
            {
                var output = Color.clear;
                ColorUtility.TryParseHtmlString(_colorHex, out output);
                _cachedConvertColorHex = output;
            }
        }
    }

    /// <summary>
    /// Service-wide settings: a maintenance notice and launcher version data, each null when its
    /// key is absent.
    /// </summary>
    [Serializable]
    public class ServiceConfigData
    {
        [JsonProperty("maintenance")]
        private MaintenanceData _maintenance = null;

        [JsonProperty("launcher_version")]
        private LauncherVersionData _launcherVersion = null;

        internal MaintenanceData Maintenance => _maintenance;
        internal LauncherVersionData LauncherVersion => _launcherVersion;

        [Serializable]
        public class MaintenanceData
        {
            [JsonProperty("is_active")]
            private bool _isActive = false;
            /// <summary>
            /// Start and end times stay unparsed strings. Nothing here reads their format or
            /// compares them with the clock.
            /// </summary>
            [JsonProperty("start_time")]
            private string _startTime = null;
            [JsonProperty("end_time")]
            private string _endTime = null;

            /// <summary>
            /// Unlike the locale dictionaries elsewhere in this file, these messages come as a list
            /// of entries that each carry their own locale. There is no en-US fallback getter, so
            /// choosing a message is left to callers.
            /// </summary>
            [JsonProperty("localized_messages")]
            private List<LocalizedMessageData> _localizedMessages = null;

            internal bool IsActive => _isActive;
            internal string StartTime => _startTime;
            internal string EndTime => _endTime;
            internal List<LocalizedMessageData> LocalizedMessages => _localizedMessages;
        }

        [Serializable]
        public class LocalizedMessageData
        {
            [JsonProperty("locale")]
            private string _locale = null;
            [JsonProperty("reason")]
            private string _reason = null;
            [JsonProperty("detail")]
            private string _detail = null;

            internal string Locale => _locale;
            internal string Reason => _reason;
            internal string Detail => _detail;
        }

        [Serializable]
        public class LauncherVersionData
        {
            [JsonProperty("app_id")]
            private string _id = null;
            /// <summary>
            /// Kept as text, and this class does no version comparison.
            /// </summary>
            [JsonProperty("min_required_version")]
            private string _minRequiredVersion = null;

            internal string Id => _id;
            internal string MinRequiredVersion => _minRequiredVersion;
        }
    }

    /// <summary>
    /// A related product entry. Its type is converted without throwing, its title, description,
    /// thumbnail and URL are localized, and its color is parsed once and cached.
    /// </summary>
    [Serializable]
    public class RelatedProductData
    {
        /// <summary>
        /// Fallback key used by every localized getter in this class when the selected locale has
        /// no entry.
        /// </summary>
        private const string DefaultLocale = "en-US";

        /*
         * ID is used to identify related product items.
         * Empty string allowed for render thumbnail only, which is POSSIBLE to CRASH IN MOST CASE.
         * UNIQUE IN ONE LIST, NULL NOT ALLOWED.
         */
        [JsonProperty("id")]
        private string _id = null;
        /*
         * How the LAUNCHER handles an item.
         * Package: Click your app thumbnail by cloud launcher or type app id to URL.
         * Hardware FreePlay or Software FreePlay: Navigate an URL.
         */
        [JsonProperty("type")]
        private string _type = null;
        [JsonProperty("color_hex")]
        private string _colorHex = null;
        /*
         * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
         * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
         * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
         * ex. en-US, ko-KR, ja-JP.
         */
        [JsonProperty("title")]
        private Dictionary<string, string> _title = null;
        [JsonProperty("description")]
        private Dictionary<string, string> _description = null;
        [JsonProperty("thumbnail")]
        private Dictionary<string, string> _thumbnail = null;
        [JsonProperty("url")]
        private Dictionary<string, string> _url = null;

        [NonSerialized]
        private Color? _cachedConvertColorHex = null;

        internal string Id => _id;
        /// <summary>
        /// Exact, case-sensitive match. Unlike AppDetailData.Platform, an unlisted or null type
        /// returns Unknown instead of throwing.
        /// </summary>
        internal RelatedProductType Type
        {
            get
            {
                switch (_type)
                {
                    case "Package":
                        return RelatedProductType.Package;
                    case "Hardware":
                        return RelatedProductType.Hardware;
                    case "Software":
                        return RelatedProductType.Software;

                    default:
                        return RelatedProductType.Unknown;
                }
            }
        }
        internal string TypeValue => _type;
        /// <summary>
        /// Tries the selected Unity Localization locale code first, then en-US, and otherwise
        /// returns null. Keys must match exactly, so "ko" does not find "ko-KR". With ko-KR
        /// selected and a map holding only en-US, the en-US title is returned; with an empty map,
        /// null. _title must be non-null, since ContainsKey is called on it.
        /// </summary>
        internal string Title
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_title.ContainsKey(locale))
                {
                    return _title[locale];
                }
                else if (_title.ContainsKey(DefaultLocale))
                {
                    return _title[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Same locale, then en-US, then null lookup as Title, over the description map.
        /// </summary>
        internal string Description
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_description.ContainsKey(locale))
                {
                    return _description[locale];
                }
                else if (_description.ContainsKey(DefaultLocale))
                {
                    return _description[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Same lookup as Title. Because each map is resolved on its own, the thumbnail may fall
        /// back to en-US while the title uses the selected locale.
        /// </summary>
        internal string Thumbnail
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_thumbnail.ContainsKey(locale))
                {
                    return _thumbnail[locale];
                }
                else if (_thumbnail.ContainsKey(DefaultLocale))
                {
                    return _thumbnail[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Same lookup as Title, over the URL map.
        /// </summary>
        internal string Url
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_url.ContainsKey(locale))
                {
                    return _url[locale];
                }
                else if (_url.ContainsKey(DefaultLocale))
                {
                    return _url[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Same parse-once cache as AppData.ConvertedColorHex. This class has no override method,
        /// so the first parsed color stays for the object's lifetime.
        /// </summary>
        internal Color ConvertedColorHex
        {
            get
            {
                if (_cachedConvertColorHex != null)
                {
                    return (Color)_cachedConvertColorHex;
                }

                var output = Color.clear;
                ColorUtility.TryParseHtmlString(_colorHex, out output);
                _cachedConvertColorHex = output;

                return (Color)_cachedConvertColorHex;
            }
        }

        /// <summary>
        /// Unknown is the zero value and the result for any unlisted type string.
        /// </summary>
        public enum RelatedProductType
        {
            Unknown,

            Package,
            Hardware,
            Software,
        }
    }

    /// <summary>
    /// Minimum and recommended specs for one app, split per platform, with each platform's sections
    /// localized by locale code.
    /// </summary>
    [Serializable]
    public class AppSpecsData
    {
        private const string DefaultLocale = "en-US";

        [JsonProperty("app_id")]
        private string _id = null;
        [JsonProperty("specs_details")]
        private List<AppSpecsDetail> _specsDetails = null;

        /// <summary>
        /// Public, like the getters of AppSpecsDetail, whereas most getters in this file are
        /// internal.
        /// </summary>
        public string Id => _id;
        internal List<AppSpecsDetail> SpecsDetails => _specsDetails;

        [Serializable]
        internal class AppSpecsDetail
        {
            /// <summary>
            /// The platform stays a raw string and is never converted to RuntimePlatform, so
            /// unlisted names do not throw here.
            /// </summary>
            [JsonProperty("platform")]
            private string _platform = null;
            public string Platform => _platform;

            [JsonProperty("title")]
            private string _title = null;
            public string Title => _title;

            /// <summary>
            /// Defaults to false when is_warning_mobile_specs is absent.
            /// </summary>
            [JsonProperty("is_warning_mobile_specs")]
            private bool isWarningMobileSpecs;
            public bool IsWarningMobileSpecs => isWarningMobileSpecs;

            /*
             * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
             * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
             * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
             * ex. en-US, ko-KR, ja-JP.
             */
            [JsonProperty("specs")]
            private Dictionary<string, List<AppSpecsSection>> _specs = null;
            /// <summary>
            /// Returns the section list for the selected locale, else for en-US, else null. The
            /// stored list itself is returned, so changes a caller makes show up on later reads.
            /// </summary>
            internal List<AppSpecsSection> Specs
            {
                get
                {
                    var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                    if (_specs.ContainsKey(locale))
                    {
                        return _specs[locale];
                    }
                    else if (_specs.ContainsKey(DefaultLocale))
                    {
                        return _specs[DefaultLocale];
                    }

                    return null;
                }
            }

            /// <summary>
            /// One row of the specs table: a section label with its minimum and recommended text,
            /// all as unparsed strings.
            /// </summary>
            [Serializable]
            internal class AppSpecsSection
            {
                [JsonProperty("section")]
                private string _section = null;
                [JsonProperty("minimum")]
                private string _minimum = null;
                [JsonProperty("recommended")]
                private string _recommended = null;

                internal string Section => _section;
                internal string Minimum => _minimum;
                internal string Recommended => _recommended;
            }
        }
    }

    /// <summary>
    /// Localized thumbnail and URL for one use case, each resolved through the selected locale,
    /// then en-US, then null.
    /// </summary>
    [Serializable]
    public class UseCasesData
    {
        private const string DefaultLocale = "en-US";

        [JsonProperty("id")]
        private string _id = null;
        /*
         * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
         * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
         * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
         * ex. en-US, ko-KR, ja-JP.
         */
        [JsonProperty("thumbnail")]
        private Dictionary<string, string> _thumbnail = null;
        [JsonProperty("url")]
        private Dictionary<string, string> _url = null;

        internal string Id => _id;
        /// <summary>
        /// Requires _thumbnail to be non-null. A locale missing from both keys gives null, not an
        /// empty string.
        /// </summary>
        internal string Thumbnail
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_thumbnail.ContainsKey(locale))
                {
                    return _thumbnail[locale];
                }
                else if (_thumbnail.ContainsKey(DefaultLocale))
                {
                    return _thumbnail[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Resolved separately from Thumbnail, so the two can come from different locales.
        /// </summary>
        internal string Url
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_url.ContainsKey(locale))
                {
                    return _url[locale];
                }
                else if (_url.ContainsKey(DefaultLocale))
                {
                    return _url[DefaultLocale];
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Ad entry with a raw group string and a localized thumbnail and URL. The two maps are
    /// resolved independently, so one may fall back to en-US while the other uses the selected
    /// locale.
    /// </summary>
    [Serializable]
    public class AdsData
    {
        private const string DefaultLocale = "en-US";

        [JsonProperty("id")]
        private string _id = null;
        [JsonProperty("group")]
        private string _group = null;
        /*
         * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
         * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
         * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
         * ex. en-US, ko-KR, ja-JP.
         */
        [JsonProperty("thumbnail")]
        private Dictionary<string, string> _thumbnail = null;
        [JsonProperty("url")]
        private Dictionary<string, string> _url = null;

        internal string Id => _id;
        internal string Group => _group;
        /// <summary>
        /// Same selected-locale, then en-US, then null lookup as the other localized getters. It
        /// requires a non-null map.
        /// </summary>
        internal string Thumbnail
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_thumbnail.ContainsKey(locale))
                {
                    return _thumbnail[locale];
                }
                else if (_thumbnail.ContainsKey(DefaultLocale))
                {
                    return _thumbnail[DefaultLocale];
                }

                return null;
            }
        }
        internal string Url
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_url.ContainsKey(locale))
                {
                    return _url[locale];
                }
                else if (_url.ContainsKey(DefaultLocale))
                {
                    return _url[DefaultLocale];
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Manual link entry: a group, a localized title and URL, an icon URL that is not localized,
    /// and a hex color.
    /// </summary>
    [Serializable]
    public class ManualsData
    {
        private const string DefaultLocale = "en-US";

        [JsonProperty("id")]
        private string _id = null;
        [JsonProperty("group")]
        private string _group = null;
        /*
         * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
         * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
         * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
         * ex. en-US, ko-KR, ja-JP.
         */
        [JsonProperty("title")]
        private Dictionary<string, string> _title = null;
        [JsonProperty("icon_url")]
        private string _iconUrl = null;
        [JsonProperty("url")]
        private Dictionary<string, string> _url = null;
        [JsonProperty("color_hex")]
        private string _colorHex = null;

        [NonSerialized]
        private Color? _cachedColorHex = null;

        internal string Id => _id;
        internal string Group => _group;
        /// <summary>
        /// Tries the selected locale, then en-US, and otherwise returns null. _title must be
        /// non-null.
        /// </summary>
        internal string Title
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_title.ContainsKey(locale))
                {
                    return _title[locale];
                }
                else if (_title.ContainsKey(DefaultLocale))
                {
                    return _title[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Not localized, unlike Title and Url.
        /// </summary>
        internal string IconUrl => _iconUrl;
        internal string Url
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_url.ContainsKey(locale))
                {
                    return _url[locale];
                }
                else if (_url.ContainsKey(DefaultLocale))
                {
                    return _url[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Same parse-once-and-cache rule as the other color getters, written with the null check
        /// inverted. There is no override method here, so the first parsed color is kept.
        /// </summary>
        internal Color ConvertedColorHex
        {
            get
            {
                if (_cachedColorHex == null)
                {
                    var output = Color.clear;
                    ColorUtility.TryParseHtmlString(_colorHex, out output);
                    _cachedColorHex = output;
                }

                return (Color)_cachedColorHex;
            }
        }
    }

    /// <summary>
    /// Localized description text and a localized set of thumbnail paths for one app.
    /// </summary>
    [Serializable]
    public class AppDescriptionData
    {
        private const string DefaultLocale = "en-US";

        [JsonProperty("app_id")]
        private string _id = null;

        /*
         * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
         * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
         * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
         * ex. en-US, ko-KR, ja-JP.
         */
        [JsonProperty("description")]
        private Dictionary<string, string> _description = null;

        /*
         * Dictinary key format is ISO 639-1 Description language code + "-" + ISO 3166-1 alpha-2 country code.
         * ISO 639-1: https://en.wikipedia.org/wiki/List_of_ISO_639_language_codes
         * ISO 3166-1 alpha-2: https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes
         * ex. en-US, ko-KR, ja-JP.
         */
        [JsonProperty("thumbnails")]
        private Dictionary<string, string[]> _thumbnails = null;

        internal string Id => _id;
        /// <summary>
        /// Tries the selected locale, then en-US, and otherwise returns null. _description must be
        /// non-null.
        /// </summary>
        internal string Description
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_description.ContainsKey(locale))
                {
                    return _description[locale];
                }
                else if (_description.ContainsKey(DefaultLocale))
                {
                    return _description[DefaultLocale];
                }

                return null;
            }
        }
        /// <summary>
        /// Picks one whole array by locale, so the selected locale's thumbnails replace the en-US
        /// ones rather than merging with them. The stored array is returned itself, so element
        /// changes by a caller persist.
        /// </summary>
        internal string[] Thumbnails
        {
            get
            {
                var locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code;
                if (_thumbnails.ContainsKey(locale))
                {
                    return _thumbnails[locale];
                }
                else if (_thumbnails.ContainsKey(DefaultLocale))
                {
                    return _thumbnails[DefaultLocale];
                }

                return null;
            }
        }
    }
}
