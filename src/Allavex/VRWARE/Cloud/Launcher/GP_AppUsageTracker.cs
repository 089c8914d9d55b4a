using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Allavex.Framework.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using UnityEngine;

namespace Allavex.VRWARE.Cloud.Launcher
{
    /// <summary>
    /// Keeps install and launch dates per app id in a JSON file under GP_Utility.DataPath. Every
    /// public method loads that file once on first use.
    /// </summary>
    public class GP_AppUsageTracker : MonoBehaviour
    {
        public class AppUsageTrackingInfo
        {
            /// <summary>
            /// Private fields are serialized through JsonProperty, so these names are the JSON keys
            /// on disk.
            /// </summary>
            [JsonProperty("last_install_date")] private DateTime? _lastInstallDate;

            [JsonProperty("last_launch_date")] private DateTime? _lastLaunchDate;

            /// <summary>
            /// Reading either property throws InvalidOperationException when the date is null.
            /// </summary>
            internal DateTime LastInstallDate => _lastInstallDate.Value;
            internal DateTime LastLaunchDate => _lastLaunchDate.Value;
            internal DateTime? RecentDate
            {
                get
                {
                    if (_lastInstallDate.HasValue || _lastLaunchDate.HasValue)
                    {
                        // Returns the later of the two dates. The Set methods fill the unset date
                        // with DateTime.MinValue, so an entry with only a launch date yields that
                        // launch date.
                        return _lastInstallDate.Value > _lastLaunchDate.Value
                            ? _lastInstallDate.Value
                            : _lastLaunchDate.Value;
                    }

                    return null;
                }
            }

            public AppUsageTrackingInfo(DateTime lastInstallDate, DateTime lastLaunchDate)
            {
                _lastInstallDate = lastInstallDate;
                _lastLaunchDate = lastLaunchDate;
            }

            public void Func_UpdateInstallDate(DateTime lastInstallDate)
            {
                _lastInstallDate = lastInstallDate;
            }

            public void Func_UpdateLaunchDate(DateTime lastLaunchDate)
            {
                _lastLaunchDate = lastLaunchDate;
            }
        }

        private const string AppUsageTrackingInfoFileName = "AppUsageTrackingInfo.json";

        private Dictionary<string, AppUsageTrackingInfo> _appUsageTrackingInfos = new();
        private bool _initialized;

        public DateTime Func_GetAppUsageRecentDate(AppData appData)
        {
            if (_initialized == false)
            {
                //  App Usage Tracking Info가 초기화 되지 않은 상태라면
                //  AppUsageTrackingInfo.json 파일을 불러오며 초기화 수행
                Func_LoadAppUsageTrackingInfo();
                _initialized = true;
            }

            if (_appUsageTrackingInfos.ContainsKey(appData.Id) && _appUsageTrackingInfos[appData.Id] != null)
            {
                //  App Id를 Key로 이전에 저장한 적이 있는 Info를 불러와줌
                DateTime? usageDate = _appUsageTrackingInfos[appData.Id].RecentDate;
                // On Windows, with no stored date, the registry InstallDate is used instead.
                if (usageDate.HasValue == false && appData.CurrentPlatformDetailData.Platform == RuntimePlatform.WindowsPlayer)
                {
                    //  Key에 해당되는 값이 없으며 Windows Platform이라면
                    //  OS의 로컬 파일에서 Window의 레지스트리를 참조하며 실제 설치날짜 등을 추적함
                    usageDate = Func_GetWindowsInstallDate(appData.CurrentPlatformDetailData);
                }

                return usageDate.Value;
            }

            // 저장된 정보가 없으니 DateTime.MinValue를 반환
            DateTime dateTime = DateTime.MinValue;
            if (appData.CurrentPlatformDetailData != null &&
                appData.CurrentPlatformDetailData.Platform == RuntimePlatform.WindowsPlayer)
            {
                //  Key에 해당되는 값이 없으며 Windows Platform이라면
                //  OS의 로컬 파일에서 Window의 레지스트리를 참조하며 실제 설치날짜 등을 추적함
                dateTime = Func_GetWindowsInstallDate(appData.CurrentPlatformDetailData);
            }

            return dateTime;
        }

        private DateTime Func_GetWindowsInstallDate(AppData.AppDetailData appDetailData)
        {
            if (_initialized == false)
            {
                //  App Usage Tracking Info가 초기화 되지 않은 상태라면
                //  AppUsageTrackingInfo.json 파일을 불러오며 초기화 수행
                Func_LoadAppUsageTrackingInfo();
                _initialized = true;
            }

            DateTime dateTime = DateTime.MinValue;

            // Both views are read in order and a later hit overwrites an earlier one. When both
            // views hold the key, the 32-bit value wins.
            RegistryView[] registryViews = new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 };
            for (int i = 0; i < registryViews.Length; i++)
            {
                using (RegistryKey localKey =
                       RegistryKey.OpenBaseKey(appDetailData.Registry.Hive, registryViews[i]))
                {
                    // With no RelativePath only Key is used. Otherwise "A" and "B" combine to
                    // "A\B" using the Windows path separator, which the registry also uses.
                    var fullPath = appDetailData.Registry.RelativePath == default
                        ? appDetailData.Registry.Key
                        : Path.Combine(
                            appDetailData.Registry.RelativePath, appDetailData.Registry.Key).Trim();
                    using (RegistryKey registryKey = localKey.OpenSubKey(fullPath))
                    {
                        // A key missing from one view is skipped, and MinValue is returned if no
                        // view has it.
                        if (registryKey == null)
                            continue;

                        object rawInstallDay = registryKey.GetValue("InstallDate");
                        if (rawInstallDay != null)
                        {
                            var value = rawInstallDay.ToString();
                            // InstallDate is read as yyyyMMdd: characters 0–3 are the year, 4–5
                            // the month and 6–7 the day. A shorter or non-numeric value throws.
                            dateTime = new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)),
                                int.Parse(value.Substring(6, 2)));
                        }
                    }
                }
            }

            return dateTime;
        }

        public void Func_SetAppInstallDate(AppData appData, DateTime dateTime)
        {
            if (_initialized == false)
            {
                //  App Usage Tracking Info가 초기화 되지 않은 상태라면
                //  AppUsageTrackingInfo.json 파일을 불러오며 초기화 수행
                Func_LoadAppUsageTrackingInfo();
                _initialized = true;
            }

            var id = appData.Id;
            if (_appUsageTrackingInfos.ContainsKey(id) && _appUsageTrackingInfos[id] != null)
            {
                //  App Id의 Key에 해당되는 Tracking Info가 존재하는 경우
                //  날짜 데이터를 갱신
                _appUsageTrackingInfos[id].Func_UpdateInstallDate(dateTime);
            }
            else
            {
                //  App Id의 Key에 해당되는 Tracking Info가 없는 경우
                //  Tracking Info를 생성하여 갱신함
                AppUsageTrackingInfo appUsageTrackingInfo = new(dateTime, DateTime.MinValue);
                _appUsageTrackingInfos.Add(id, appUsageTrackingInfo);
            }

            // Every change rewrites the whole file.
            Func_SaveAppUsageTrackingInfo();
        }

        public void Func_SetAppLaunchDate(AppData appData, DateTime dateTime)
        {
            if (_initialized == false)
            {
                //  App Usage Tracking Info가 초기화 되지 않은 상태라면
                //  AppUsageTrackingInfo.json 파일을 불러오며 초기화 수행
                Func_LoadAppUsageTrackingInfo();
                _initialized = true;
            }

            var id = appData.Id;
            if (_appUsageTrackingInfos.ContainsKey(id) && _appUsageTrackingInfos[id] != null)
            {
                //  App Id의 Key에 해당되는 Tracking Info가 존재하는 경우
                //  날짜 데이터를 갱신
                _appUsageTrackingInfos[id].Func_UpdateLaunchDate(dateTime);
            }
            else
            {
                //  App Id의 Key에 해당되는 Tracking Info가 없는 경우
                //  Tracking Info를 생성하여 갱신함
                AppUsageTrackingInfo appUsageTrackingInfo = new(DateTime.MinValue, dateTime);
                _appUsageTrackingInfos.Add(id, appUsageTrackingInfo);
            }

            Func_SaveAppUsageTrackingInfo();
        }

        private void Func_LoadAppUsageTrackingInfo()
        {
            var filePath = Path.Combine(GP_Utility.DataPath, AppUsageTrackingInfoFileName);

            // 파일이 존재하는 경우
            if (File.Exists(filePath))
            {
                // Loading replaces the in-memory dictionary entirely.
                _appUsageTrackingInfos =
                    JsonConvert.DeserializeObject<Dictionary<string, AppUsageTrackingInfo>>(File.ReadAllText(filePath));
            }
            else
            {
                // 파일은 없지만 갱신된 정보가 있다면 파일을 바로 생성할 수 있도록 시도
                if (_appUsageTrackingInfos.Count > 0)
                {
                    Func_SaveAppUsageTrackingInfo();
                    Func_LoadAppUsageTrackingInfo();
                }
            }
        }

        private void Func_SaveAppUsageTrackingInfo()
        {
            var filePath = Path.Combine(GP_Utility.DataPath, AppUsageTrackingInfoFileName);

            File.WriteAllText(filePath, JsonConvert.SerializeObject(_appUsageTrackingInfos, Formatting.Indented));
        }

        public string[] Func_GetAppIdFromRecentUsageDate()
        {
            if (_initialized == false)
            {
                //  App Usage Tracking Info가 초기화 되지 않은 상태라면
                //  AppUsageTrackingInfo.json 파일을 불러오며 초기화 수행
                Func_LoadAppUsageTrackingInfo();
                _initialized = true;
            }

            // Ordered newest first. A null RecentDate compares below any date, so such entries
            // come last.
            return _appUsageTrackingInfos.ToArray().OrderByDescending(info => info.Value.RecentDate).Select(info => info.Key)
                .ToArray();
        }
    }
}
