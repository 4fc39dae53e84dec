namespace Silhouette.Connect.Authentication
{
    using System.Threading;
    using System.Threading.Tasks;
    using IdentityModel.OidcClient;
    using IdentityModel.OidcClient.Results;

    /// <summary>
    /// The OIDC client that signs in through the system browser and refreshes tokens.
    /// </summary>
    public interface IAuthenticationClient
    {
        /// <summary>
        /// The sign-in address while a login waits for the browser, otherwise null.
        /// </summary>
        string CurrentStartUrl { get; }

        Task<LoginResult> LoginAsync(string loginHint, CancellationToken cancellationToken);

        Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken);
    }
}
