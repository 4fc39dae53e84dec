/*
 * Runs a database callback against a fresh command. Each Execute call gets a connection from
 * Database.Instance, creates a command on it and passes the command to the caller's delegate. The
 * command and connection are disposed when the call returns or throws, so the delegate must finish
 * all its work with the command inside the call.
 */
using System;
using System.Data;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain;
using Silhouette.TokenService.DataAccess;

namespace Silhouette.DataAccess
{
    public class TokenServiceDataCommandExecutor : ICommandExecutor
    {
        public void Execute(Action<IDbCommand> action)
        {
            using (ConnectionWrapper connection = Database.Instance.GetConnection())
            {
                using (var command = connection.Connection.CreateCommand())
                {
                    action(command);
                }
            }
        }

        public T Execute<T>(Func<IDbCommand, T> action)
        {
            using (ConnectionWrapper connection = Database.Instance.GetConnection())
            {
                using (var command = connection.Connection.CreateCommand())
                {
                    // The result is computed before the command and connection are disposed, so a
                    // lazily evaluated result that reads from the command later would run after
                    // disposal.
                    T result = action(command);
                    return result;
                }
            }
        }
    }
}
