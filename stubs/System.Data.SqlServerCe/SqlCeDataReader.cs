// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: a reader only
// comes from an open connection, and none opens here, so no reader is ever made.
using System.Collections;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : DbDataReader
    {
        internal SqlCeDataReader()
        {
        }

        private static InvalidOperationException Closed() => new InvalidOperationException("The SQL Server Compact reader is closed.");

        public override int Depth => 0;
        public override int FieldCount => throw Closed();
        public override bool HasRows => false;
        public override bool IsClosed => true;
        public override int RecordsAffected => -1;
        public override object this[int ordinal] => throw Closed();
        public override object this[string name] => throw Closed();
        public override bool GetBoolean(int ordinal) => throw Closed();
        public override byte GetByte(int ordinal) => throw Closed();
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw Closed();
        public override char GetChar(int ordinal) => throw Closed();
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw Closed();
        public override string GetDataTypeName(int ordinal) => throw Closed();
        public override DateTime GetDateTime(int ordinal) => throw Closed();
        public override decimal GetDecimal(int ordinal) => throw Closed();
        public override double GetDouble(int ordinal) => throw Closed();
        public override IEnumerator GetEnumerator() => throw Closed();
        public override Type GetFieldType(int ordinal) => throw Closed();
        public override float GetFloat(int ordinal) => throw Closed();
        public override Guid GetGuid(int ordinal) => throw Closed();
        public override short GetInt16(int ordinal) => throw Closed();
        public override int GetInt32(int ordinal) => throw Closed();
        public override long GetInt64(int ordinal) => throw Closed();
        public override string GetName(int ordinal) => throw Closed();
        public override int GetOrdinal(string name) => throw Closed();
        public override string GetString(int ordinal) => throw Closed();
        public override object GetValue(int ordinal) => throw Closed();
        public override int GetValues(object[] values) => throw Closed();
        public override bool IsDBNull(int ordinal) => throw Closed();
        public override bool NextResult() => false;
        public override bool Read() => false;
    }
}
