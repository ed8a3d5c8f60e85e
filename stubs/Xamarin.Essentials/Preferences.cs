// Stands in for Xamarin.Essentials.Preferences: key/value settings kept in preferences.xml in
// HostBridge.DataFolder, loaded on first use and written on every Set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every value is held as text in a dictionary guarded by one lock. A typed Get parses that
    /// text with the invariant culture and gives the default when the text is missing or doesn't
    /// parse. Reset runs when the data folder changes, so the next read reloads.
    /// </summary>
    public static class Preferences
    {
        static readonly object locker = new object();
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(HostBridge.DataFolder, "preferences.xml");

        internal static void Reset()
        {
            lock (locker)
                values = null;
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (XElement e in XDocument.Load(FilePath).Root.Elements("entry"))
                            values[(string)e.Attribute("key")] = e.Value;
                    }
                }
                return values;
            }
        }

        static string GetText(string key)
        {
            lock (locker)
                return Values.TryGetValue(key, out string v) ? v : null;
        }

        static void SetText(string key, string value)
        {
            lock (locker)
            {
                // Like the real store, a null string removes the key.
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = value;
                XElement root = new XElement("preferences");
                foreach (KeyValuePair<string, string> kv in Values)
                    root.Add(new XElement("entry", new XAttribute("key", kv.Key), kv.Value));
                new XDocument(root).Save(FilePath);
            }
        }

        public static string Get(string key, string defaultValue) => GetText(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue)
            => bool.TryParse(GetText(key), out bool v) ? v : defaultValue;

        public static int Get(string key, int defaultValue)
            => int.TryParse(GetText(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public static long Get(string key, long defaultValue)
            => long.TryParse(GetText(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : defaultValue;

        public static void Set(string key, string value) => SetText(key, value);

        public static void Set(string key, bool value) => SetText(key, value.ToString());

        public static void Set(string key, int value) => SetText(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, long value) => SetText(key, value.ToString(CultureInfo.InvariantCulture));
    }
}
