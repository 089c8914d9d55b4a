/*
 * Finds locally installed Windows applications by querying the registry uninstall keys through
 * PowerShell. Each lookup builds a script string, runs it through
 * GP_PowerShellHandler.ExecuteCommand and splits the semicolon-separated text it prints into
 * LocalAppStatus records. The 64-bit key is searched first, then the 32-bit Wow6432Node key.
 * Versions come from a second PowerShell call that reads an executable's ProductVersion. The
 * single-app lookups return a status with IsInstalled false rather than null when nothing is
 * found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

namespace Allavex.VRWARE.Cloud.Core
{
    public class GP_AppStatusChecker
    {
        /// <summary>
        /// Combined with a trailing wildcard below, so Get-ItemProperty lists every uninstall entry
        /// under the key.
        /// </summary>
        private const string PowerShellRegPath64 = @"HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string PowerShellRegPath32 = @"HKLM:\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        
        [Serializable]
        public class LocalAppStatus
        {
            public bool IsInstalled;
            public string AppVersion;
            public string InstallPath;
            public string Architecture;
            public string AppName;
            public string AppId;
            public Texture2D AppIcon;
        }
        
        public class AppCheckEventArgs : EventArgs
        {
            public LocalAppStatus Info { get; }
            
            public AppCheckEventArgs(LocalAppStatus info)
            {
                Info = info;
            }
        }
        
        /// <summary>
        /// Returns entries from both registry views whose Publisher contains pub, with 64-bit
        /// results first; the list is empty, not null, when nothing matches.
        /// </summary>
        public static List<LocalAppStatus> Func_FindPub(string pub)
        {
            List<LocalAppStatus> findInfoList = new List<LocalAppStatus>();
            findInfoList.AddRange(GetAllAppsViaPowerShell(Path.Combine(PowerShellRegPath64, "*"), "Publisher", pub, "x64"));
            findInfoList.AddRange(GetAllAppsViaPowerShell(Path.Combine(PowerShellRegPath32, "*"), "Publisher", pub, "x86"));
            return findInfoList;
        }
        
        public static LocalAppStatus Func_FindInstallApp(string appName, string fileName)
        {
            return Func_FindWindowsApp(appName, fileName);
        }
        
        /// <summary>
        /// Falls back to a plain file check: if the registry has no match but appPath/fileName
        /// exists, a status is built from that folder with the file's version and no architecture.
        /// </summary>
        public static LocalAppStatus Func_FindDownloadApp(string appName, string fileName, string appPath)
        {
            LocalAppStatus status = Func_FindWindowsApp(appName, fileName);
            string exePath = Path.Combine(appPath, fileName);
            if (!status.IsInstalled && File.Exists(exePath))
            {
                status = new LocalAppStatus { IsInstalled = true, AppName = appName, InstallPath = appPath, AppVersion = GetFileVersion(exePath) };
            }
            return status;
        }

        private static LocalAppStatus Func_FindWindowsApp(string appName, string fileName)
        {
            return GetAppInfo(appName, fileName);
        }
        
        private static LocalAppStatus GetAppInfo(string targetAppName, string exeName)
        {
            // The ?? operator means the 32-bit key is queried only when the 64-bit query printed
            // nothing.
            LocalAppStatus status = FindInRegistry(Path.Combine(PowerShellRegPath64, "*"), targetAppName, "x64", exeName) ??
                                    FindInRegistry(Path.Combine(PowerShellRegPath32, "*"), targetAppName, "x86", exeName);
            
            Debug.Log(status?.InstallPath);
            
            // When InstallPath/exeName exists, the version is read again from that file and
            // replaces the one FindInRegistry already set.
            if (status != null && !string.IsNullOrEmpty(status.InstallPath))
            {
                string exePath = Path.Combine(status.InstallPath, exeName);
                
                Debug.Log(exePath);
                if (File.Exists(exePath))
                {
                    status.AppVersion = GetFileVersion(exePath);
                }
            }
            
            // Never returns null: a miss yields a status with IsInstalled false and only AppName
            // filled.
            return status ?? new LocalAppStatus()
            {
                IsInstalled = false,
                AppName = targetAppName
            };
        }
        
        /// <summary>
        /// The result is the trimmed text PowerShell prints for the file's ProductVersion.
        /// </summary>
        private static string GetFileVersion(string filePath)
        {
            return GP_PowerShellHandler.ExecuteCommand($"(Get-Item '{EscapePowerShellLiteral(filePath)}').VersionInfo.ProductVersion");
        }

        /// <summary>
        /// Doubles each single-quote character, including the typographic variants that PowerShell
        /// also treats as quotes, so the value stays inside a single-quoted literal; for example
        /// it's becomes it''s. Null or empty input is returned as is.
        /// </summary>
        private static string EscapePowerShellLiteral(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                builder.Append(c);
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B') builder.Append(c);
            }
            
            return builder.ToString();
        }

        /// <summary>
        /// An explicit exeName wins. Otherwise the DisplayIcon value is used with any ",index"
        /// suffix and surrounding quotes cut off, so "a.exe",0 gives a.exe.
        /// </summary>
        private static string ExtractExePath(string installPath, string displayIcon, string exeName)
        {
            if (!string.IsNullOrEmpty(exeName)) return Path.Combine(installPath, exeName);
            if (!string.IsNullOrEmpty(displayIcon))
                return displayIcon.Split(',')[0].Trim('"');
            return string.Empty;
        }
        
        private static LocalAppStatus FindInRegistry(string regPath, string targetAppName, string arch, string exeName)
        {
            // Prints only the first entry whose DisplayName contains the name, as
            // DisplayName;InstallLocation, so the output is empty when nothing matches.
            string psCmd = $@"[Console]::OutputEncoding = [System.Text.Encoding]::UTF8;
            $app = Get-ItemProperty '{EscapePowerShellLiteral(regPath)}' | Where-Object {{ $_.DisplayName -like '*{EscapePowerShellLiteral(targetAppName)}*' }} | Select-Object -First 1;
            if ($app) {{ Write-Host ""$($app.DisplayName);$($app.InstallLocation)"" }}";
            
            string output = GP_PowerShellHandler.ExecuteCommand(psCmd);
            if (string.IsNullOrEmpty(output)) return null;
            
            Debug.Log(output);
            
            // For the output App;C:\Apps\App this gives AppName App and InstallPath C:/Apps/App,
            // with backslashes turned into forward slashes.
            string[] values = output.Split(';');
            LocalAppStatus status = new LocalAppStatus
            {
                IsInstalled = true,
                AppName = values[0],
                InstallPath = values.Length > 1 ? values[1].Replace(@"\", "/") : string.Empty,
                Architecture = arch
            };
            string exePath = ExtractExePath(status.InstallPath, values.Length > 2 ? values[2] : "", exeName);
            
            status.AppVersion = GetFileVersion(exePath);
            
            return status;
        }
        
        private static List<LocalAppStatus> GetAllAppsViaPowerShell(string regPath, string filterType, string filterValue, string arch)
        {
            List<LocalAppStatus> results = new List<LocalAppStatus>();
            // Each match is printed as one line of five fields joined by semicolons: DisplayName,
            // InstallLocation, DisplayIcon, Publisher and the registry key name PSChildName.
            string psCommand = $"[Console]::OutputEncoding = [System.Text.Encoding]::UTF8; $apps = Get-ItemProperty '{EscapePowerShellLiteral(regPath)}' | Where-Object {{ $_.{filterType} -like '*{EscapePowerShellLiteral(filterValue)}*' }}; " +
                               "foreach ($app in $apps) { Write-Output ([string[]]($app.DisplayName, $app.InstallLocation, $app.DisplayIcon, $app.Publisher, $app.PSChildName) -join ';') }";
            string output = GP_PowerShellHandler.ExecuteCommand(psCommand);

            if (string.IsNullOrEmpty(output)) return results;
            
            // 문자열 앞에 BOM 혹은 보이지 않는 특수문자가 있다면 제거
            if (output[0] == '\uFEFF') output = output.Substring(1);
            
            // Splits on any line ending and drops blank lines, so each remaining line describes
            // one app.
            string[] lines = output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                string[] values = line.Split(';');
                // Lines with fewer than four fields are skipped; the registry key name in the
                // fifth field becomes AppId.
                if (values.Length >= 4)
                {
                    LocalAppStatus status = new()
                    {
                        IsInstalled = true,
                        AppName = values[0].Trim(),
                        InstallPath = values[1].Trim(),
                        Architecture = arch,
                        AppId = values[4].Trim()
                    };
                    
                    results.Add(status);
                }
            }
            
            return results;
        }
    }
}
