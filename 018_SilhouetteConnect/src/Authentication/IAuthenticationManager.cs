namespace Silhouette.Connect.Authentication
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Signs the user in and out and hands out access tokens for the sync server.
    /// </summary>
    public interface IAuthenticationManager
    {
        Task<AuthenticationManager.LoginResult> LoginAsync(CancellationToken cancellationToken);

        void Logout();

        /// <summary>
        /// Returns null when no access token can be had, even after a new login.
        /// </summary>
        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Opens the sign-in page again; false when no sign-in is waiting.
        /// </summary>
        bool ReopenBrowser();
    }
}
