// Stand-in for Microsoft.Owin (package not served): read access to a multi-valued string collection.
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
        /// <summary>The values of <paramref name="key"/> joined with ',' (null when absent).</summary>
        string this[string key] { get; }

        string Get(string key);

        IList<string> GetValues(string key);
    }
}
