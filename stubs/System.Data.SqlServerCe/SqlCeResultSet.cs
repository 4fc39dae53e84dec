// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: an updatable
// result set only comes from an open connection, and none opens here.
namespace System.Data.SqlServerCe
{
    public sealed class SqlCeResultSet : SqlCeDataReader
    {
        internal SqlCeResultSet()
        {
        }

        public void SetValue(int ordinal, object value)
        {
            throw new InvalidOperationException("The SQL Server Compact result set is closed.");
        }

        public void Update()
        {
            throw new InvalidOperationException("The SQL Server Compact result set is closed.");
        }
    }
}
