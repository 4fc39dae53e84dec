// Stand-in for Microsoft.Owin (package not served): the cookies of the request's Cookie header.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public class RequestCookieCollection : IEnumerable<KeyValuePair<string, string>>
    {
        public RequestCookieCollection(IDictionary<string, string> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
        }

        private IDictionary<string, string> Store { get; }

        /// <summary>The cookie's value, or null when the request has no such cookie.</summary>
        public string this[string key] => Store.TryGetValue(key, out var value) ? value : null;

        public int Count => Store.Count;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => Store.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Parses "a=1; b=2" (first occurrence of a name wins).</summary>
        internal static RequestCookieCollection Parse(string header)
        {
            var store = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var part in (header ?? string.Empty).Split(';', ','))
            {
                var equals = part.IndexOf('=');
                if (equals <= 0) continue;
                var name = part.Substring(0, equals).Trim();
                var value = part.Substring(equals + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"') value = value.Substring(1, value.Length - 2);
                if (!store.ContainsKey(name)) store[name] = Uri.UnescapeDataString(value);
            }
            return new RequestCookieCollection(store);
        }
    }
}
