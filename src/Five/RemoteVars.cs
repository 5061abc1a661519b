/*
 * Keeps one static table of tunable values keyed by collection and key. A key must be added before
 * Load for it to be fetched, and Get converts whatever value is current into the requested type on
 * the way out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Five
{
    /// <summary>
    /// Values the server may change. Add registers a key with its default; Load asks a getter (the
    /// remote config) for every registered key, giving it the default as text, and keeps its answers.
    /// Get returns the loaded value, else the default.
    /// </summary>
    public static class RemoteVars
    {
        private class Entry
        {
            public string collection;
            public string key;
            public Type type;
            public object defaultValue;
            public object loadedValue;
            public bool loaded;
        }

        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        private static string Key(string collection, string key)
        {
            // Joins the two names with a slash, so collection "shop" and key "price" share the
            // entry "shop/price".
            return collection + "/" + key;
        }

        public static void Add<T>(string collection, string key, T defaultValue)
        {
            Entry entry;
            if (!entries.TryGetValue(Key(collection, key), out entry))
            {
                entry = new Entry { collection = collection, key = key };
                entries[Key(collection, key)] = entry;
            }
            // Adding an existing key again replaces its type and default but keeps any value
            // already loaded.
            entry.type = typeof(T);
            entry.defaultValue = defaultValue;
        }

        public static T Get<T>(string collection, string key)
        {
            Entry entry;
            if (!entries.TryGetValue(Key(collection, key), out entry))
            {
                // An unregistered key gives default(T), not a registered default.
                return default(T);
            }
            object value = entry.loaded ? entry.loadedValue : entry.defaultValue;
            if (value is T)
            {
                return (T)value;
            }
            // This conversion throws when the stored value cannot become T.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void Load(Func<string, string, string, string> getter)
        {
            foreach (Entry entry in entries.Values)
            {
                // Defaults reach the getter as invariant text, so 1.5f is sent as "1.5" whatever
                // the device culture.
                string defaultText = Convert.ToString(entry.defaultValue, CultureInfo.InvariantCulture);
                string answer = getter(entry.collection, entry.key, defaultText);
                try
                {
                    entry.loadedValue = Convert.ChangeType(answer, entry.type, CultureInfo.InvariantCulture);
                    entry.loaded = true;
                }
                catch (Exception)
                {
                    // A failed conversion leaves the entry as it was: a value from an earlier Load
                    // stays, otherwise Get keeps returning the default.
                    Debug.LogError("RemoteVars: " + entry.collection + "." + entry.key + " is not a " + entry.type.Name + ": " + answer);
                }
            }
        }
    }
}
