/*
 * Reads a typed value from a DataRow by column name, with strict checks. A missing column throws,
 * DBNull maps to default only for reference or nullable types, and no conversion is attempted.
 */
using System;
using System.Data;

namespace Silhouette.DataAccess.Extensions
{
    public static class DataRowExtensions
    {
        public static T GetValue<T>(this DataRow row, string columnName)
        {
            if (!row.Table.Columns.Contains(columnName))
                throw new IndexOutOfRangeException("Table contains no column named '" + columnName + "'");

            Type targetType = typeof(T);
            object value = row[columnName];

            if (value == DBNull.Value)
            {
                if (targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null)
                    throw new InvalidCastException("Value is null but type '" + targetType.FullName + "' can not be assigned a null value.");
                return default(T);
            }

            // The stored value must already be a T, so an Int32 column read as long throws here
            // instead of widening.
            if (!targetType.IsInstanceOfType(value))
                throw new InvalidCastException("Value is of type '" + value.GetType().FullName + "' but expected type is '" + targetType.FullName + "'.");

            return (T)value;
        }
    }
}
