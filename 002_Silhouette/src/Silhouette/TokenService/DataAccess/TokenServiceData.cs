/*
 * Resets a client's secret by running a stored procedure through the injected command executor,
 * which supplies the command to the delegate.
 */
using System;
using System.Data;

namespace Silhouette.TokenService.DataAccess
{
    public class TokenServiceData : ITokenServiceData
    {
        private readonly ICommandExecutor executor;

        public TokenServiceData(ICommandExecutor executor)
        {
            this.executor = executor ?? throw new ArgumentNullException(nameof(executor));
        }

        public void ResetClientSecret(string clientId, string newSecret)
        {
            // Both checks run before the executor is called, so a null argument never reaches the
            // database.
            if (clientId is null) throw new ArgumentNullException(nameof(clientId));
            if (newSecret is null) throw new ArgumentNullException(nameof(newSecret));

            this.executor.Execute(
                delegate (IDbCommand command)
                {
                    // With CommandType.StoredProcedure the text is taken as a procedure name, and
                    // the parameters are passed by name.
                    command.CommandText = "sp_updateClientSecret";
                    command.CommandType = CommandType.StoredProcedure;
                    command.AddParameterWithValue("@clientId", System.Data.DbType.String, clientId);
                    command.AddParameterWithValue("@newSecret", System.Data.DbType.String, newSecret);
                    // The affected-row count is discarded, so an unknown client ID does not raise
                    // an error here.
                    command.ExecuteNonQuery();
                });
        }
    }
}
