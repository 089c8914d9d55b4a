// Stand-in for Windows PowerShell, for the commands the launcher sends through GP_PowerShellHandler
// (`-NoProfile -Command "<command>"`, double quotes inside the command escaped as \"):
//   start '<target>'                                  prints the command to stderr; nothing is opened here.
//   (Get-Item '<path>').VersionInfo.ProductVersion    writes the file's product version.
//   ... Get-ItemProperty '<key>\*' | Where-Object { $_.<Property> -like '<pattern>' } ...
//        reads the subkeys of <key> from Mono's registry (HKLM: LocalMachine, HKCU: CurrentUser), keeps those whose
//        property matches, the first one only after `Select-Object -First 1`, and writes for each what the command's
//        `Write-Host "<a>;<b>"` or `Write-Output ([string[]](<a>, ...) -join '<separator>')` asks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        string command = string.Join(" ", args.SkipWhile(arg => arg != "-Command").Skip(1)).Trim();
        if (command.StartsWith("start "))
        {
            Console.Error.WriteLine("[powershell] " + command);
            return 0;
        }

        var version = Regex.Match(command, @"^\(Get-Item '((?:[^']|'')*)'\)\.VersionInfo\.ProductVersion$");
        if (version.Success)
        {
            string path = Literal(version.Groups[1].Value);
            if (!File.Exists(path))
            {
                Console.Error.WriteLine($"Get-Item : Cannot find path '{path}' because it does not exist.");
                return 1;
            }
            Console.WriteLine(FileVersionInfo.GetVersionInfo(path).ProductVersion);
            return 0;
        }

        var query = Regex.Match(command, @"Get-ItemProperty '(HKLM|HKCU):\\((?:[^']|'')*)[\\/]\*' \| Where-Object \{ \$_\.(\w+) -like '((?:[^']|'')*)' \}");
        if (!query.Success)
        {
            Console.Error.WriteLine("[powershell] not understood: " + command);
            return 1;
        }
        RegistryKey hive = query.Groups[1].Value == "HKLM" ? Registry.LocalMachine : Registry.CurrentUser;
        // Square brackets stay literal here, while PowerShell's -like reads them as a character
        // set.
        var like = new Regex("^" + Regex.Escape(Literal(query.Groups[4].Value)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        var matches = new List<RegistryKey>();
        using (RegistryKey parent = hive.OpenSubKey(Literal(query.Groups[2].Value)))
        {
            foreach (string name in parent?.GetSubKeyNames() ?? new string[0])
            {
                RegistryKey key = parent.OpenSubKey(name);
                // Only string values are tested here. PowerShell's -like would also match a
                // number, such as a DWORD, by its text.
                if (Value(key, query.Groups[3].Value) is string value && like.IsMatch(value)) matches.Add(key);
            }
        }
        if (command.Contains("Select-Object -First 1")) matches = matches.Take(1).ToList();

        var writeHost = Regex.Match(command, @"Write-Host (.*?) \}");
        var writeOutput = Regex.Match(command, @"Write-Output \(\[string\[\]\]\((.*?)\) -join '((?:[^']|'')*)'\)");
        foreach (RegistryKey key in matches)
        {
            if (writeHost.Success)
            {
                Console.WriteLine(Expand(writeHost.Groups[1].Value.Trim('"'), key));
            }
            else if (writeOutput.Success)
            {
                Console.WriteLine(string.Join(Literal(writeOutput.Groups[2].Value), writeOutput.Groups[1].Value.Split(',').Select(item => Expand(item.Trim(), key))));
            }
        }
        return 0;
    }

    // A single-quoted PowerShell literal's text ('' stands for ').
    static string Literal(string text) => text.Replace("''", "'");

    // A property of an entry: its registry value, or PSChildName, the subkey's own name.
    static object Value(RegistryKey key, string property) =>
        property == "PSChildName" ? key.Name.Substring(key.Name.LastIndexOf('\\') + 1) : key.GetValue(property);

    // `$($app.<Property>)` and `$app.<Property>` replaced by the entry's value.
    static string Expand(string text, RegistryKey key) =>
        Regex.Replace(text, @"\$\(\$\w+\.(\w+)\)|\$\w+\.(\w+)", m => Value(key, m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)?.ToString() ?? "");
}
