// Stand-in for Unity's Localization, Addressables handles and Input System packages.
// Locales are English, Japanese, Chinese (Traditional, Simplified) and Korean; string tables are read from
// Localization/<table>.json under Resources.SearchPaths ({"en": {"key": "text"}, "ja": {...}}); an entry missing
// from the selected locale's table gives the English table's (the fallback locale), one missing from both an
// empty string, which the callers treat as "use the key".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>An operation that is already complete: everything here loads synchronously.</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly TObject result;
        public AsyncOperationHandle(TObject result) => this.result = result;
        /// <summary>
        /// IsDone, IsValid and Status are fixed at true, true and Succeeded, even for a default
        /// handle. Addressables reports a default or released handle as not valid, and a real
        /// handle may still be loading.
        /// </summary>
        public bool IsDone => true;
        public bool IsValid() => true;
        public TObject Result => result;
        public AsyncOperationStatus Status => AsyncOperationStatus.Succeeded;
        public TObject WaitForCompletion() => result;
        public System.Threading.Tasks.Task<TObject> Task => System.Threading.Tasks.Task.FromResult(result);
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => false;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;
        public string Code { get; }
        public System.Globalization.CultureInfo CultureInfo => new System.Globalization.CultureInfo(Code);
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code)
        {
            var l = CreateInstance<Locale>();
            l.Identifier = new LocaleIdentifier(code);
            l.name = code;
            return l;
        }
        public override string ToString() => Identifier.Code;
    }

    namespace Tables
    {
        public struct TableReference
        {
            public string TableCollectionName { get; }
            TableReference(string name) => TableCollectionName = name;
            public static implicit operator TableReference(string name) => new TableReference(name);
            public override string ToString() => TableCollectionName;
        }
        public struct TableEntryReference
        {
            public string Key { get; }
            TableEntryReference(string key) => Key = key;
            public static implicit operator TableEntryReference(string key) => new TableEntryReference(key);
            public override string ToString() => Key;
        }
        public class StringTableEntry
        {
            public string Key { get; set; }
            public string Value { get; set; }
            public string GetLocalizedString(params object[] args) => args == null || args.Length == 0 ? Value : string.Format(Value, args);
        }
        public class StringTable : ScriptableObject
        {
            internal readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();
            public string TableCollectionName { get; internal set; }
            public Locale LocaleIdentifier { get; internal set; }
            public StringTableEntry GetEntry(string key) => entries.TryGetValue(key, out var e) ? e : null;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    using UnityEngine.Localization.Tables;
    using UnityEngine.ResourceManagement.AsyncOperations;

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(string code);
    }

    sealed class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new[] { "en", "ja", "zh-Hant", "zh-Hans", "ko" }.Select(Locale.CreateLocale).ToList();
        public Locale GetLocale(string code) => Locales.FirstOrDefault(l => l.Identifier.Code == code);
    }

    public class LocalizedStringDatabase
    {
        readonly Dictionary<string, StringTable> cache = new Dictionary<string, StringTable>();

        public StringTable GetTable(TableReference table, Locale locale = null)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            string key = table.TableCollectionName + "/" + locale?.Identifier.Code;
            if (cache.TryGetValue(key, out var t)) return t;
            t = ScriptableObject.CreateInstance<StringTable>();
            t.TableCollectionName = table.TableCollectionName;
            t.LocaleIdentifier = locale;
            foreach (var dir in Resources.SearchPaths)
            {
                var file = Path.Combine(dir, "Localization", table.TableCollectionName + ".json");
                if (!File.Exists(file)) continue;
                var all = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file));
                if (locale != null && all.TryGetValue(locale.Identifier.Code, out var entries))
                    foreach (var e in entries) t.entries[e.Key] = new StringTableEntry { Key = e.Key, Value = e.Value };
                break;
            }
            return cache[key] = t;
        }

        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference table, Locale locale = null)
            => new AsyncOperationHandle<StringTable>(GetTable(table, locale));

        public string GetLocalizedString(TableReference table, TableEntryReference entry, params object[] arguments)
            => GetLocalizedString(table, entry, LocalizationSettings.SelectedLocale, arguments);
        /// <summary>
        /// If the entry is missing, this falls back to the English table and then to an empty
        /// string. Unity instead follows the fallback locales configured for each locale and its
        /// own missing-translation handling.
        /// </summary>
        public string GetLocalizedString(TableReference table, TableEntryReference entry, Locale locale, params object[] arguments)
            => (GetTable(table, locale).GetEntry(entry.Key) ?? GetTable(table, LocalizationSettings.AvailableLocales.GetLocale("en")).GetEntry(entry.Key))
                ?.GetLocalizedString(arguments) ?? "";
    }

    public class LocalizationSettings : ScriptableObject
    {
        static Locale selected;
        static ILocalesProvider locales;
        static LocalizedStringDatabase database;
        static LocalizationSettings instance;

        public static event Action<Locale> SelectedLocaleChanged;
        /// <summary>
        /// This is always true here, whereas Unity reports whether a localization settings asset
        /// exists.
        /// </summary>
        public static bool HasSettings => true;
        public static LocalizationSettings Instance => instance ??= CreateInstance<LocalizationSettings>();
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(Instance);
        public static ILocalesProvider AvailableLocales => locales ??= new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase => database ??= new LocalizedStringDatabase();
        public static Locale SelectedLocale
        {
            // On first read this picks English directly. Unity picks the starting locale through
            // its configured startup locale selectors.
            get => selected ??= AvailableLocales.GetLocale("en");
            set
            {
                if (value == selected) return;
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        /// <summary>A fresh start (EngineLoop.Reset): startup locale again, tables read anew from the search paths.</summary>
        internal static void ResetState() { selected = null; database = null; }
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputControl { public string name { get; protected set; } }
    public class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue value;
        public TValue ReadValue() => value;
    }
    public class ButtonControl : InputControl<float>
    {
        public bool isPressed { get; set; }
        public bool wasPressedThisFrame { get; set; }
    }
    public class Vector2Control : InputControl<Vector2> { public void Set(Vector2 v) => value = v; }
    public class TouchControl : InputControl<Vector2>
    {
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl press { get; } = new ButtonControl();
    }

    /// <summary>Devices hold state that the host sets; nothing is read from hardware.</summary>
    public class Mouse
    {
        /// <summary>
        /// Here current has a public setter and starts as a new device, so it is never null until
        /// the host sets it. Unity's is read-only outside the package and is null when no mouse is
        /// connected.
        /// </summary>
        public static Mouse current { get; set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }
    public class Touchscreen
    {
        public static Touchscreen current { get; set; }
        public TouchControl primaryTouch { get; } = new TouchControl();
    }
    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();
    }
}
