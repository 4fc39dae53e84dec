/*
 * Reads only the first element of a LookupNoteValue array.
 */
using System.Linq;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public static class LookupNoteValueExtensions
    {
        public static string GetDisplayString(this LookupNoteValue[] value)
        {
            // A null or empty array gives an empty string, never null.
            return value?.FirstOrDefault()?.GetDisplayString() ?? string.Empty;
        }

        public static string GetExpressionValue(this LookupNoteValue[] value)
        {
            // A null or empty array gives null here instead.
            return value?.FirstOrDefault()?.Code;
        }
    }
}
