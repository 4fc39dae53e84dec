/*
 * Resets a client's secret in token service data. The new secret is a fresh Guid string, and
 * storage receives its Sha256() form. The plain value is returned to the caller only when storage
 * succeeds.
 */
using System;
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.Shared.Security;
using Silhouette.TokenService.DataAccess;

namespace Silhouette.Api.Admin.Configuration
{
    public class ResetClientSecretService : IResetClientSecretService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResetClientSecretService));

        private ITokenServiceData tokenServiceData;

        public ResetClientSecretService(ITokenServiceData tokenServiceData)
        {
            this.tokenServiceData =
                tokenServiceData ?? throw new ArgumentNullException(nameof(tokenServiceData));
        }

        public IOperationResult<string> ResetSecret(string clientId)
        {
            // A blank client id is rejected before any secret is generated.
            if (string.IsNullOrWhiteSpace(clientId))
            {
                return OperationResult<string>.Error(OperationStatus.BadData, "A ClientId is required.");
            }

            var newSecret = Guid.NewGuid().ToString();
            try
            {
                tokenServiceData.ResetClientSecret(clientId, newSecret.Sha256());
            }
            catch (Exception ex)
            {
                // The client id and exception go to the log, but the caller only gets a BadData
                // result without a message.
                Log.Error($"Failed to reset the secret for '{clientId}'", ex);
                return OperationResult<string>.Error(OperationStatus.BadData);
            }

            return OperationResult<string>.Ok(newSecret);
        }
    }
}
