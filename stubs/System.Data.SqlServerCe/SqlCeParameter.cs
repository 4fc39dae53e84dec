// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: a named value
// for a command.
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter : DbParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }
}
