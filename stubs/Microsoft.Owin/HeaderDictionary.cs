// Stand-in for Microsoft.Owin (package not served): a view over owin.RequestHeaders / owin.ResponseHeaders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Owin
{
    public class HeaderDictionary : IHeaderDictionary
    {
        public HeaderDictionary(IDictionary<string, string[]> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
        }

        private IDictionary<string, string[]> Store { get; }

        public string this[string key]
        {
            get => Get(key);
            set => Set(key, value);
        }

        string[] IDictionary<string, string[]>.this[string key]
        {
            get => Store[key];
            set => Store[key] = value;
        }

        public string Get(string key)
        {
            return Store.TryGetValue(key, out var values) && values != null ? string.Join(",", values) : null;
        }

        public IList<string> GetValues(string key)
        {
            return Store.TryGetValue(key, out var values) ? values : null;
        }

        public void Append(string key, string value)
        {
            // The value becomes a separate array entry, even when it is null or empty.
            // Microsoft.Owin instead joins it to the existing entry with ',' and skips empty
            // values.
            Store[key] = Store.TryGetValue(key, out var values) && values != null ? values.Concat(new[] { value }).ToArray() : new[] { value };
        }

        public void Set(string key, string value)
        {
            if (string.IsNullOrEmpty(value)) Store.Remove(key);
            else Store[key] = new[] { value };
        }

        public void SetValues(string key, params string[] values)
        {
            if (values == null || values.Length == 0) Store.Remove(key);
            else Store[key] = values;
        }

        public ICollection<string> Keys => Store.Keys;

        public ICollection<string[]> Values => Store.Values;

        public int Count => Store.Count;

        public bool IsReadOnly => Store.IsReadOnly;

        public void Add(string key, string[] value) => Store.Add(key, value);

        public bool ContainsKey(string key) => Store.ContainsKey(key);

        public bool Remove(string key) => Store.Remove(key);

        public bool TryGetValue(string key, out string[] value) => Store.TryGetValue(key, out value);

        public void Add(KeyValuePair<string, string[]> item) => Store.Add(item);

        public void Clear() => Store.Clear();

        public bool Contains(KeyValuePair<string, string[]> item) => Store.Contains(item);

        public void CopyTo(KeyValuePair<string, string[]>[] array, int arrayIndex) => Store.CopyTo(array, arrayIndex);

        public bool Remove(KeyValuePair<string, string[]> item) => Store.Remove(item);

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => Store.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
