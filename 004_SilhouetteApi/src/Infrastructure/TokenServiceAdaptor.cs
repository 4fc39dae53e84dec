using System;
using System.Net.Http;
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Infrastructure
{
    /// <summary>
    /// Password handling through the token service's API.
    /// </summary>
    public class TokenServiceAdaptor : ITokenServiceAdaptor
    {
        private readonly ITokenServiceHttpClient tokenServiceHttpClient;

        public TokenServiceAdaptor(ITokenServiceHttpClient tokenServiceHttpClient)
        {
            this.tokenServiceHttpClient = tokenServiceHttpClient ?? throw new ArgumentNullException(nameof(tokenServiceHttpClient));
        }

        public Task SetPassword(Guid userId, string newPassword, bool forcePasswordChange, bool ignorePasswordHistory)
        {
            return tokenServiceHttpClient.PostAsync<object>($"api/users/{userId}/password", new
            {
                Password = newPassword,
                ForcePasswordChange = forcePasswordChange,
                IgnorePasswordHistory = ignorePasswordHistory
            });
        }

        public Task<PasswordOptions> GetPasswordOptions()
        {
            return tokenServiceHttpClient.GetAsync<PasswordOptions>("api/password/options");
        }

        public Task<bool> ValidatePassword(Guid userId, string password)
        {
            return tokenServiceHttpClient.PostAsync<bool>($"api/users/{userId}/password/validate", new { Password = password });
        }

        /// <summary>
        /// A refused token or a failing token service is answered as an error result.
        /// </summary>
        public async Task<IOperationResult> ResetCredentials(Guid credentialsId, string newPassword)
        {
            try
            {
                await tokenServiceHttpClient.PostAsync<object>($"api/credentials/{credentialsId}/reset", new { Password = newPassword });
                return OperationResult.Ok();
            }
            catch (UnauthorizedAccessException ex)
            {
                return OperationResult.Error(OperationStatus.Unauthorized, ex.Message);
            }
            catch (HttpRequestException ex)
            {
                return OperationResult.Error(OperationStatus.BadData, new OperationError("password", ex.Message));
            }
        }
    }
}
