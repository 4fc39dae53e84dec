/*
 * Adds typed date reads and lazy row projection to IDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Silhouette.DataAccess.Extensions
{
    public static class IDataReaderExtensions
    {
        public static DateTimeOffset GetDateTimeOffset(this IDataReader reader, int ordinal)
        {
            return (DateTimeOffset)reader[ordinal];
        }

        public static DateTime GetDateTimeUtc(this IDataReader reader, int ordinal)
        {
            DateTime result = reader.GetDateTime(ordinal);
            // SpecifyKind only relabels the value as UTC; the stored clock time is not converted.
            return DateTime.SpecifyKind(result, DateTimeKind.Utc);
        }

        /// <summary>
        /// Lazy: rows are read only as the result is enumerated, so the reader must stay open and
        /// each row can be consumed only once.
        /// </summary>
        public static IEnumerable<T> Select<T>(this IDataReader reader, Func<IDataReader, T> projection)
        {
            while (reader.Read())
            {
                yield return projection(reader);
            }
        }
    }
}
