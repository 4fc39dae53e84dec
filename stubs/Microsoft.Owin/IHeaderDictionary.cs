// Stand-in for Microsoft.Owin (package not served): request or response headers.
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public interface IHeaderDictionary : IReadableStringCollection, IDictionary<string, string[]>
    {
        /// <summary>Gets the values joined with ','; sets a single value.</summary>
        new string this[string key] { get; set; }

        void Append(string key, string value);

        void Set(string key, string value);

        void SetValues(string key, params string[] values);
    }
}
