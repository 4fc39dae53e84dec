using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Shared.Util
{
    /// <summary>
    /// Writes lists as text, e.g. for an SQL "IN (...)" list or a log line.
    /// </summary>
    public static class ListExtensions
    {
        public enum Quote
        {
            None,

            /// <summary>Each item in single quotes.</summary>
            Single
        }

        /// <summary>
        /// The items joined with ", ", each quoted as asked. For example {a, b} with Quote.Single
        /// gives "'a', 'b'".
        /// </summary>
        public static string ToCommaSeparatedString<T>(this IEnumerable<T> items, Quote quote)
        {
            string mark = quote == Quote.Single ? "'" : string.Empty;
            return string.Join(", ", items.Select(item => mark + item + mark));
        }
    }
}
