/*
 * Tests GP_AppStatusChecker against an HKLM uninstall entry that the test creates. The checker
 * must find the app by display name, by publisher and by a download folder. Name, publisher and
 * key carry a fresh suffix so they match no other entry, and the finally block removes the key.
 */
using System;
using System.IO;
using Allavex.VRWARE.Cloud.Core;
using Microsoft.Win32;
using Xunit;

namespace VRWARE.Cloud.Launcher.Tests
{
    public class AppStatusCheckerTests
    {
        // An uninstall entry under HKLM, read back through PowerShell (the stand-in on PATH), as the checker asks for it.
        [Fact]
        public void AnInstalledAppIsFoundByNameWithItsExeVersionAndByPublisherWithItsKeyAndADownloadedOneAtItsPath()
        {
            // The same eight-character suffix goes into the name, publisher and key, so each
            // lookup below can match only this entry.
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8), name = "Demo Studio " + suffix, publisher = "Allavex " + suffix;
            string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DemoStudio" + suffix, dir = Path.Combine(Harness.Root, "stubs/App/bin/Debug/net48");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("DisplayName", name);
                // Points at the built App.exe, whose file version and architecture the checker
                // reports.
                key.SetValue("InstallLocation", dir);
                key.SetValue("Publisher", publisher);
            }
            try
            {
                var status = GP_AppStatusChecker.Func_FindInstallApp(name, "App.exe");
                // Version "1.2.0" and "x64" come from App.exe in the install folder.
                Assert.Equal((true, name, dir, "1.2.0", "x64"), (status.IsInstalled, status.AppName, status.InstallPath, status.AppVersion, status.Architecture));

                // Exactly one entry has this publisher, and it is this test's key.
                var entry = Assert.Single(GP_AppStatusChecker.Func_FindPub(publisher));
                Assert.Equal((name, dir), (entry.AppName, entry.InstallPath));
                Assert.Equal("demostudio" + suffix, entry.AppId.ToLowerInvariant());   // Mono's registry keeps key names in lower case

                // A name with no registry entry is reported as not installed.
                Assert.False(GP_AppStatusChecker.Func_FindInstallApp("Unknown " + suffix, "App.exe").IsInstalled);
                var downloaded = GP_AppStatusChecker.Func_FindDownloadApp("Unknown " + suffix, "App.exe", dir);   // not registered: found at its path
                Assert.Equal((true, dir, "1.2.0"), (downloaded.IsInstalled, downloaded.InstallPath, downloaded.AppVersion));
            }
            finally
            {
                // Passing false means a key that is already gone raises no error.
                Registry.LocalMachine.DeleteSubKeyTree(keyName, false);
            }
        }
    }
}
