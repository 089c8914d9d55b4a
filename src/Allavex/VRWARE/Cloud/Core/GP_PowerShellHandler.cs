/*
 * Runs one PowerShell command in a hidden process and returns its trimmed standard output; on
 * Windows versions below 6.1 it does not run the command.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Allavex.VRWARE.Cloud.Core
{
    public class GP_PowerShellHandler
    {
        private const string UnsupportedOSVersion = "Unsupported OS Version ( Windows 7 or later )";
        
        public static string ExecuteCommand(string command)
        {
            Version ver = Environment.OSVersion.Version;
            
            // Version 6.1 is Windows 7; lower versions get this fixed message back in place of
            // output.
            if (ver.Major < 6 || (ver.Major == 6 && ver.Minor < 1)) return UnsupportedOSVersion;
            
            // Inner double quotes are backslash-escaped so the command stays one -Command
            // argument; standard error is not redirected, so only standard output is captured.
            ProcessStartInfo psi = new()
            {
                FileName = "powershell.exe",
                Arguments = $"-NoProfile -Command \"{command.Replace("\"", "\\\"")}\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            
            using var proc = Process.Start(psi);
            using var reader = proc.StandardOutput;
            // Reading to the end before WaitForExit keeps a full output buffer from blocking the
            // child process.
            string output = reader.ReadToEnd();
            proc.WaitForExit();
            
            return output.Trim();
        }
    }
}
