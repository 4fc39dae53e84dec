/*
 * Adds DateTimeOffset reads and a column-existence check to IDataRecord.
 */
using System;
using System.Data;

namespace Silhouette.DataAccess.Extensions
{
    public static class IDataRecordExtensions
    {
        public static DateTimeOffset GetDateTimeOffset(this IDataRecord reader, int ordinal)
        {
            return (DateTimeOffset)reader.GetValue(ordinal);
        }

        public static bool HasColumn(this IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                // Linear scan with a case-insensitive ordinal comparison, so "ID" matches a column
                // named "Id".
                if (dr.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
