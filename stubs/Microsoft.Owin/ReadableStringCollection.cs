// Stand-in for Microsoft.Owin (package not served): query and form values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public class ReadableStringCollection : IReadableStringCollection
    {
        public ReadableStringCollection(IDictionary<string, string[]> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
        }

        private IDictionary<string, string[]> Store { get; }

        public string this[string key] => Get(key);

        public string Get(string key)
        {
            return Store.TryGetValue(key, out var values) && values != null ? string.Join(",", values) : null;
        }

        public IList<string> GetValues(string key)
        {
            return Store.TryGetValue(key, out var values) ? values : null;
        }

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => Store.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Parses "a=1&amp;b=2" (query string or url-encoded form); '+' stands for a space.</summary>
        internal static IDictionary<string, string[]> Parse(string text)
        {
            var lists = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (text ?? string.Empty).Split('&'))
            {
                if (pair.Length == 0) continue;
                var equals = pair.IndexOf('=');
                var name = Unescape(equals < 0 ? pair : pair.Substring(0, equals));
                var value = equals < 0 ? string.Empty : Unescape(pair.Substring(equals + 1));
                if (!lists.TryGetValue(name, out var list)) lists[name] = list = new List<string>();
                list.Add(value);
            }
            var store = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in lists) store[entry.Key] = entry.Value.ToArray();
            return store;
        }

        private static string Unescape(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
