// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: a command
// needs an open connection, and no connection opens here.
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            Transaction = transaction;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection { get; set; }

        public new SqlCeTransaction Transaction { get; set; }

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (SqlCeConnection)value;
        }

        protected override DbTransaction DbTransaction
        {
            get => Transaction;
            set => Transaction = (SqlCeTransaction)value;
        }

        public new SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        protected override DbParameterCollection DbParameterCollection => Parameters;

        /// <summary>
        /// Every execute method here throws; SQL Server Compact runs the command over an open
        /// connection.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            throw NotOpen();
        }

        public new SqlCeDataReader ExecuteReader()
        {
            throw NotOpen();
        }

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            throw NotOpen();
        }

        public override int ExecuteNonQuery()
        {
            throw NotOpen();
        }

        public override object ExecuteScalar()
        {
            throw NotOpen();
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        /// <summary>
        /// Throws here; SQL Server Compact returns a new SqlCeParameter.
        /// </summary>
        protected override DbParameter CreateDbParameter()
        {
            throw new NotSupportedException("SQL Server Compact parameters are not available on this machine.");
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        private InvalidOperationException NotOpen()
        {
            return new InvalidOperationException("The SQL Server Compact connection is not open: SQL Server Compact is not available on this machine.");
        }
    }
}
