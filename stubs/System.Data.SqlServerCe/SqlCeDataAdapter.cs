// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: filling a
// table runs the select command, which needs a connection that opens, and none opens here.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
