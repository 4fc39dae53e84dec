// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which is not served: the embedded
// engine can't be had here, so a connection refuses to open.
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private ConnectionState state = ConnectionState.Closed;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => string.Empty;

        /// <summary>The file named by the connection string's data source.</summary>
        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty };
                return builder.TryGetValue("data source", out object value) ? value as string : string.Empty;
            }
        }

        public override string ServerVersion => string.Empty;

        public override ConnectionState State => state;

        /// <summary>
        /// Always throws, unlike SQL Server Compact, which opens the database file named by the
        /// data source.
        /// </summary>
        public override void Open()
        {
            throw new InvalidOperationException(
                "SQL Server Compact is not available on this machine: the connection to '" + DataSource + "' can't be opened.");
        }

        public override void Close()
        {
            state = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new InvalidOperationException("The SQL Server Compact connection is not open.");
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new InvalidOperationException("The SQL Server Compact connection is not open.");
        }
    }
}
