// Stand-in for a content app, its installer and its uninstaller: one managed exe whose file name gives its role.
//   <AppKey>_Setup.exe      installer: copies itself into <install root>/<AppKey>/ as <AppKey>.exe and
//                           <AppKey>_Uninstall.exe and writes the key Apps.json names for the app,
//                           HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\<AppKey>
//                           (InstallLocation, DisplayIcon, UninstallString, DisplayName, DisplayVersion).
//   <AppKey>_Uninstall.exe  uninstaller: removes the app, itself and the key.
//   <AppKey>.exe            the app: prints its arguments and exits 0.
// Install root: the environment variable VRWARE_INSTALL_DIR, else Programs under the data folder
// (VRWARE_DATA_DIR, else .data in the current folder), as the launcher's data folder is chosen.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

static class Program
{
    const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

    static int Main(string[] args)
    {
        string self = Assembly.GetEntryAssembly().Location;
        string name = Path.GetFileNameWithoutExtension(self);
        try
        {
            if (name.EndsWith("_Setup"))
                return Install(self, name.Substring(0, name.Length - "_Setup".Length));
            if (name.EndsWith("_Uninstall"))
                return Uninstall(self, name.Substring(0, name.Length - "_Uninstall".Length));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"[{name}] failed: {e.Message}");
            return 1;
        }
        Console.WriteLine($"[{name}] started with {args.Length} argument(s)");
        foreach (string arg in args)
            Console.WriteLine($"[{name}] {arg}");
        return 0;
    }

    static int Install(string self, string key)
    {
        string root = Environment.GetEnvironmentVariable("VRWARE_INSTALL_DIR");
        if (string.IsNullOrEmpty(root))
            root = Path.Combine(Environment.GetEnvironmentVariable("VRWARE_DATA_DIR") ?? ".data", "Programs");
        string dir = Path.Combine(Path.GetFullPath(root), key);
        string app = Path.Combine(dir, key + ".exe"), uninstaller = Path.Combine(dir, key + "_Uninstall.exe");
        Directory.CreateDirectory(dir);
        File.Copy(self, app, true);
        File.Copy(self, uninstaller, true);
        using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(UninstallKey + key))
        {
            reg.SetValue("DisplayName", key);
            reg.SetValue("DisplayVersion", FileVersionInfo.GetVersionInfo(self).ProductVersion);
            reg.SetValue("InstallLocation", dir);
            reg.SetValue("DisplayIcon", app + ",0");
            reg.SetValue("UninstallString", $"\"{uninstaller}\"");
        }
        Console.WriteLine($"[{key} setup] installed {app}");
        return 0;
    }

    static int Uninstall(string self, string key)
    {
        string dir = Path.GetDirectoryName(self);
        File.Delete(Path.Combine(dir, key + ".exe"));
        File.Delete(self);
        if (Directory.GetFileSystemEntries(dir).Length == 0)
            Directory.Delete(dir);
        Registry.CurrentUser.DeleteSubKeyTree(UninstallKey + key, false);
        Console.WriteLine($"[{key} uninstall] removed {dir}");
        return 0;
    }
}
