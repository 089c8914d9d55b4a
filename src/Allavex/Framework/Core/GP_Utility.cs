/*
 * Static helpers for the display index, the platform, cached data folders, byte-size text and web
 * URL checks. DataPath picks a folder by platform and caches it; TempPath builds on DataPath, and
 * both create their folder on each read if it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Allavex.Framework.Core
{
    // Allavex에서 사용하는 유틸리티 클래스
    public class GP_Utility
    {
        /// <summary>
        /// 현재 창이 모니터에 표시된 순서확인
        /// ex :  1번모니터 : 1 / 2번모니터 : 2
        /// </summary>
        /// <returns></returns>
        public static int Func_CurrentDisplayNumber()
        {
            var info = new List<DisplayInfo>(); Screen.GetDisplayLayout(info);
            // IndexOf gives -1 when the main window's display is not in the layout, so the result
            // is then 0; on the second listed display it is 2.
            return info.IndexOf(Screen.mainWindowDisplayInfo) + 1;
        }

        public static RuntimePlatform Platform(bool withoutEditor = true) =>
            Application.platform;

        private static string _cachedDataPath, _cachedTempPath;

        // *시작시 최초 1회 조회 (Awake/Start/OnEnable)*
        // Allavex 시스템 내부의 데이터가 저장되는 적합한 PATH를 반환 (ReadOnly)
        public static string DataPath
        {
            get
            {
                if (string.IsNullOrEmpty(_cachedDataPath))
                {
                    // In the editor Application.platform is an editor value such as WindowsEditor,
                    // which falls to the default branch below.
                    RuntimePlatform platform = Application.isEditor ? Platform() : Application.platform;

                    switch (platform)
                    {
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.WebGLPlayer:
                        case RuntimePlatform.WindowsServer:
                        {
                            // These platforms use the StreamingAssets folder; all others use the
                            // persistent data folder.
                            _cachedDataPath = Path.Combine(Application.streamingAssetsPath, "datas");
                            break;
                        }
                        case RuntimePlatform.OSXPlayer:
                        case RuntimePlatform.IPhonePlayer:
                        case RuntimePlatform.Android:
                        default:
                        {
                            _cachedDataPath = Path.Combine(Application.persistentDataPath, "datas");
                            break;
                        }
                    }
                }

                // Checked on every read, so a folder deleted at runtime is recreated.
                if (!Directory.Exists(_cachedDataPath))
                    Directory.CreateDirectory(_cachedDataPath);

                return _cachedDataPath;
            }
        }

        // *시작시 최초 1회 조회 (Awake/Start/OnEnable)*
        // Allavex 시스템 내부의 임시 데이터가 저장되는 적합한 PATH를 반환
        public static string TempPath
        {
            get
            {
                if (string.IsNullOrEmpty(_cachedTempPath))
                {
                    // Reading DataPath here also creates the parent folder; the result is
                    // DataPath/Temp.
                    _cachedTempPath = Path.Combine(DataPath, "Temp");
                }

                if (!Directory.Exists(_cachedTempPath))
                {
                    Directory.CreateDirectory(_cachedTempPath);
                }

                return _cachedTempPath;
            }
        }
        
        // bytes를 MB 단위로 변환
        public static float ConvertBytesToMegabytes(ulong bytes)
        {
            // E.g. 1,572,864 bytes gives 1.5.
            return (float)bytes / (1024f * 1024f);
        }
        
        public static string FormatFileSize(ulong bytes)
        {
            // Thresholds use 1024-based units; e.g. 5,242,880 bytes gives "5.0 MB", 2048 gives "2
            // KB", and 512 gives "0.50 KB".
            if (bytes >= 1_073_741_824) // GB
                return $"{Math.Round(bytes / 1_073_741_824.0, 3):0.00} GB";
            else if (bytes >= 1_048_576) // MB
                return $"{Math.Round(bytes / 1_048_576.0, 2):0.0} MB";
            else if (bytes >= 1_024) // KB
                return $"{Math.Round(bytes / 1024.0, 1):0} KB";
            else
                return $"{bytes / 1024.0:0.00} KB"; // 1KB 이하
        }

        // 과거에 사용된 기능
        public static string ConvertFileSize(ulong bytes, string format)
        {
            // The unit name is matched case-sensitively; any other string, such as "gb" or "TB",
            // yields null.
            switch (format)
            {
                case "GB":
                    return $"{Math.Round(bytes / 1_073_741_824.0, 3):0.00}";
                case "MB":
                    return $"{Math.Round(bytes / 1_048_576.0, 2):0.0}";
                case "KB":
                    return bytes >= 1024 ?
                        $"{Math.Round(bytes / 1024.0, 1):0}" :
                        $"{bytes / 1024.0:0.00} KB";
                default:
                    return null;
            }
        }

        // http/https 형식의 웹 URL인지 확인
        public static bool IsWebUrl(string url)
        {
            // Only absolute http or https URLs pass; null, relative paths and other schemes such
            // as ftp give false.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri result) &&
                   (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }
    }
}
