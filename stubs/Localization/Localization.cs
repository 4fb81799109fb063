// Stand-in for Unity's Localization package: the available locales, read from
// Localization/Locales.json beside the game ([{"code":"es",...},...]), and the selected one
// (the first listed until set).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Localization
{
    public readonly struct LocaleIdentifier
    {
        internal LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
    }

    public sealed class Locale
    {
        internal Locale(string code) { Identifier = new LocaleIdentifier(code); }
        public LocaleIdentifier Identifier { get; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public sealed class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public static class LocalizationSettings
    {
        private static LocalesProvider _available;
        private static Locale _selected;

        public static LocalesProvider AvailableLocales
        {
            get
            {
                if (_available == null)
                {
                    _available = new LocalesProvider();
                    string file = Path.Combine(AppContext.BaseDirectory, "Localization", "Locales.json");
                    foreach (JToken entry in JArray.Parse(File.ReadAllText(file)))
                    {
                        _available.Locales.Add(new Locale((string)entry["code"]));
                    }
                }
                return _available;
            }
        }

        public static Locale SelectedLocale
        {
            // Falls back only to the first listed locale. Unity's settings instead pick the
            // startup locale through their selectors, such as the command line or the system
            // language.
            get => _selected ??= AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null;
            set => _selected = value;
        }

        internal static void Reset() => _selected = null;
    }
}
