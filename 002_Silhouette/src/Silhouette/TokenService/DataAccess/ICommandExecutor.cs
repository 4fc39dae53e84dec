/*
 * Lets callers run work against a database command, with or without returning a result.
 */
using System;
using System.Data;

namespace Silhouette.TokenService.DataAccess
{
    public interface ICommandExecutor
    {
        void Execute(Action<IDbCommand> action);
        T Execute<T>(Func<IDbCommand, T> action);
    }
}
