// Stand-in for Unity's Localization package (UnityEngine.Localization*): locales en-US (the default) and ko-KR,
// SelectedLocale with SelectedLocaleChanged, and LocalizedString reading the project's string tables. The tables are
// plain JSON files, one per locale, "<locale code>.json" = { "<table>": { "<entry>": "text" } }, in the folder named by
// the VRWARE_STRING_TABLES setting (default: "StringTables" beside the running program).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
        public CultureInfo CultureInfo => string.IsNullOrEmpty(Code) ? null : CultureInfo.GetCultureInfo(Code);
        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; internal set; }
        public string LocaleName { get => name; set => name = value; }

        public static Locale CreateLocale(LocaleIdentifier identifier)
        {
            var locale = CreateInstance<Locale>();
            locale.Identifier = identifier;
            locale.LocaleName = $"{identifier.CultureInfo.EnglishName} ({identifier.Code})";
            return locale;
        }
    }

    [Serializable]
    public class LocalizedString
    {
        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }

        // The entry's text in the selected locale, formatted with the arguments when there are any.
        public string GetLocalizedString(params object[] arguments)
        {
            string table = TableReference.TableCollectionName;
            string entry = TableEntryReference.Key ?? TableEntryReference.KeyId.ToString();
            string text = LocalizationSettings.Lookup(table, entry);
            if (text == null) return $"No translation found for '{entry}' in {table}";
            return arguments != null && arguments.Length > 0 ? string.Format(LocalizationSettings.SelectedLocale.Identifier.CultureInfo, text, arguments) : text;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }
        public static implicit operator TableReference(string tableCollectionName) => new TableReference { TableCollectionName = tableCollectionName };
    }

    // An entry named by key. The JSON tables hold only names, so the key id (which the shared table data would hold)
    // is derived from the name: stable and distinct per key.
    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public long KeyId { get; private set; }

        public static implicit operator TableEntryReference(string key)
        {
            long id = unchecked((long)14695981039346656037UL);
            foreach (char c in key ?? "") id = unchecked((id ^ c) * 1099511628211L);
            return new TableEntryReference { Key = key, KeyId = id & long.MaxValue };
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
        public Locale GetLocale(LocaleIdentifier id) => Locales.Find(l => l.Identifier.Code == id.Code);
    }

    public class LocalizationSettings
    {
        static readonly object s_lock = new object();
        static LocalesProvider s_locales;
        static Locale s_selected;
        static ResourceOperation s_initialization;
        static Dictionary<string, Dictionary<string, Dictionary<string, string>>> s_tables; // locale -> table -> entry -> text

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalesProvider AvailableLocales
        {
            get
            {
                lock (s_lock)
                    if (s_locales == null)
                    {
                        s_locales = new LocalesProvider();
                        s_locales.Locales.Add(Locale.CreateLocale("en-US"));
                        s_locales.Locales.Add(Locale.CreateLocale("ko-KR"));
                    }
                return s_locales;
            }
        }

        public static Locale SelectedLocale
        {
            // This stub starts with en-US until the setter runs, unlike the Localization package,
            // which chooses the first locale through its startup locale selectors.
            get => s_selected ??= AvailableLocales.GetLocale("en-US");
            set
            {
                if (ReferenceEquals(s_selected, value)) return;
                s_selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        // Loads the string tables in the next frame.
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get
            {
                lock (s_lock)
                    if (s_initialization == null)
                        s_initialization = ResourceOperation.Later(op =>
                        {
                            Tables();
                            op.Succeed(new LocalizationSettings());
                        });
                return new AsyncOperationHandle<LocalizationSettings>(s_initialization);
            }
        }

        internal static string Lookup(string table, string entry)
        {
            return table != null && entry != null
                && Tables().TryGetValue(SelectedLocale.Identifier.Code, out var tables)
                && tables.TryGetValue(table, out var entries) && entries.TryGetValue(entry, out var text) ? text : null;
        }

        static Dictionary<string, Dictionary<string, Dictionary<string, string>>> Tables()
        {
            lock (s_lock)
            {
                if (s_tables != null) return s_tables;
                s_tables = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
                string folder = Environment.GetEnvironmentVariable("VRWARE_STRING_TABLES");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StringTables");
                foreach (var locale in AvailableLocales.Locales)
                {
                    string file = Path.Combine(folder, locale.Identifier.Code + ".json");
                    if (!File.Exists(file)) { Debug.LogWarning($"[Localization] no string tables for {locale.Identifier.Code} at {file}"); continue; }
                    s_tables[locale.Identifier.Code] = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file));
                }
                return s_tables;
            }
        }
    }
}
