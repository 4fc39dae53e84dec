/*
 * Reads typed values from a DataRow by column name and turns a missing column or a database null
 * into a fixed fallback instead of an error. GetObject does the lookup and each typed getter casts
 * its result, so a value of another type still throws InvalidCastException. GetOrdinal pairs a
 * reader column's name with its index.
 */
using System;
using System.Data;

namespace Silhouette.DataAccess
{
    public static class DataUtil
    {
        public static object GetObject(DataRow row, string field)
        {
            // A null name returns null before the column lookup, so each typed getter then returns
            // its fallback.
            if (field == null)
            {
                return null;
            }

            // Checking Contains first means an absent column gives null instead of an exception
            // from the indexer.
            if (row.Table.Columns.Contains(field))
            {
                return row[field];
            }
            return null;
        }

        public static string GetString(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return null;
            }

            // This is a direct cast, so an int value in this column throws rather than being
            // converted.
            return (string)o;
        }

        public static Guid GetGuid(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return Guid.Empty;
            }
            return (Guid)o;
        }

        public static bool GetBool(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return false;
            }
            return (bool)o;
        }

        public static bool GetBool(DataRow row, string field, bool defaultValue)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return defaultValue;
            }
            return (bool)o;
        }

        public static Single GetFloat(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                // −1 is the fallback, so a stored −1 reads the same as a missing value.
                return -1;
            }
            return (Single)o;
        }

        public static int GetInt(DataRow row, string field, int defaultValue)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return defaultValue;
            }
            // Unboxing needs an exact int; a long or short value throws InvalidCastException.
            return (int)o;
        }

        public static double GetDouble(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return -1;
            }
            return (double)o;
        }

        public static DateTime GetDateTime(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                // DateTime.MinValue stands for a missing or null value.
                return DateTime.MinValue;
            }
            return (System.DateTime)o;
        }

        public static byte[] GetByteArray(DataRow row, string field)
        {
            object o = GetObject(row, field);
            if (o == null || o == DBNull.Value)
            {
                return null;
            }
            return (byte[])o;
        }

        public static Tuple<string, int> GetOrdinal(IDataReader reader, string name)
        {
            // IDataReader.GetOrdinal throws when the name is absent, unlike the row getters above.
            int index = reader.GetOrdinal(name);
            return new Tuple<string, int>(name, index);
        }
    }
}
