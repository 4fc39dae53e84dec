using System;
using System.Data;
using System.Data.SqlClient;
using Silhouette.TokenService.DataAccess;
using Xunit;

namespace Silhouette.TokenService.DataAccess.Tests
{
    public class TokenServiceDataTests
    {
        /// <summary>
        /// Hands the action a SqlClient command on a connection that is never opened (no SQL Server here), and keeps
        /// the command for inspection.
        /// </summary>
        private sealed class UnopenedSqlExecutor : ICommandExecutor
        {
            public SqlCommand Command;
            public int Calls;

            public void Execute(Action<IDbCommand> action)
            {
                Calls++;
                // The connection is never opened; port 1 and the one-second timeout only keep a
                // stray open attempt short.
                var connection = new SqlConnection("Data Source=127.0.0.1,1;Initial Catalog=Silhouette;Connect Timeout=1");
                // The command is kept before the action runs, so it can be inspected after the
                // action throws.
                Command = connection.CreateCommand();
                action(Command);
            }

            public T Execute<T>(Func<IDbCommand, T> action)
            {
                // ResetClientSecret must use the void overload; calling this one would fail the
                // test with the wrong exception.
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void ResetClientSecret_calls_sp_updateClientSecret_with_the_client_and_new_secret()
        {
            var executor = new UnopenedSqlExecutor();

            // The command is run on SQL Server, which can't be had here: it stops at the closed connection.
            Assert.Throws<InvalidOperationException>(() => new TokenServiceData(executor).ResetClientSecret("silhouette_mobile", "c2VjcmV0"));

            Assert.Equal("sp_updateClientSecret", executor.Command.CommandText);
            Assert.Equal(CommandType.StoredProcedure, executor.Command.CommandType);
            Assert.Equal(2, executor.Command.Parameters.Count);
            Assert.Equal("@clientId", executor.Command.Parameters[0].ParameterName);
            // Only the client id's DbType is checked; the secret's is not.
            Assert.Equal(DbType.String, executor.Command.Parameters[0].DbType);
            Assert.Equal("silhouette_mobile", executor.Command.Parameters[0].Value);
            Assert.Equal("@newSecret", executor.Command.Parameters[1].ParameterName);
            Assert.Equal("c2VjcmV0", executor.Command.Parameters[1].Value);
        }

        [Fact]
        public void ResetClientSecret_refuses_a_null_client_or_secret_before_running_any_command()
        {
            var executor = new UnopenedSqlExecutor();
            var data = new TokenServiceData(executor);

            Assert.Equal("clientId", Assert.Throws<ArgumentNullException>(() => data.ResetClientSecret(null, "secret")).ParamName);
            Assert.Equal("newSecret", Assert.Throws<ArgumentNullException>(() => data.ResetClientSecret("client", null)).ParamName);
            // The null checks fire before the executor is ever called.
            Assert.Equal(0, executor.Calls);
        }
    }
}
