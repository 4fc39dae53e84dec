namespace Silhouette.Connect.Authentication.Standalone
{
    using System;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Silhouette.Connect.Infrastructure.Logging;
    using Silhouette.DataAccess.Domain;
    using Silhouette.Shared.Security;

    /// <summary>
    /// Sign-in on a standalone machine: the Windows account the program runs as signs in as its local staff user.
    /// There is no server, so there is no browser sign-in and no access token.
    /// </summary>
    public class AuthenticationManagerStandalone : IAuthenticationManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AuthenticationManagerStandalone));

        private readonly IWindowsIdentityProvider windowsIdentityProvider;
        private readonly IStandaloneWindowsUserService standaloneWindowsUserService;
        private readonly ILoginAttemptLogger loginAttemptLogger;

        public AuthenticationManagerStandalone(
            IWindowsIdentityProvider windowsIdentityProvider,
            IStandaloneWindowsUserService standaloneWindowsUserService,
            ILoginAttemptLogger loginAttemptLogger)
        {
            this.windowsIdentityProvider = windowsIdentityProvider ?? throw new ArgumentNullException(nameof(windowsIdentityProvider));
            this.standaloneWindowsUserService = standaloneWindowsUserService ?? throw new ArgumentNullException(nameof(standaloneWindowsUserService));
            this.loginAttemptLogger = loginAttemptLogger ?? throw new ArgumentNullException(nameof(loginAttemptLogger));
        }

        public Task<AuthenticationManager.LoginResult> LoginAsync(CancellationToken cancellationToken)
        {
            // Checked only here; the rest of the login runs synchronously and is not cancelled.
            cancellationToken.ThrowIfCancellationRequested();
            // Cleared first, so a failed lookup leaves no one signed in, not the previous user.
            SilhouetteIdentity.Current = null;

            var windowsIdentity = this.windowsIdentityProvider.GetCurrent();
            var user = this.standaloneWindowsUserService.GetUser(windowsIdentity);
            // No matching local staff user: the login fails and no attempt is recorded.
            if (user == null)
            {
                Log.WarnFormat("No staff user for Windows account '{0}'.", windowsIdentity.Name);
                return Task.FromResult(AuthenticationManager.LoginResult.Failed);
            }

            // The authentication type comes from the Windows account; ClaimsIdentity counts as
            // authenticated only when that type is non-empty.
            var identity = new ClaimsIdentity(
                new[]
                {
                    new Claim(SilhouetteClaimTypes.Subject, user.StaffUserId.ToString()),
                    new Claim(ClaimTypes.Name, user.UserName),
                },
                windowsIdentity.AuthenticationType);
            SilhouetteIdentity.Current = new ClaimsPrincipal(identity);
            // Works on the principal just made current, so it must come after the assignment.
            SilhouetteIdentity.Current.SetSilhouetteAuthorizationClaims();

            // Only successful logins are recorded here; the logger may hold the record back until
            // the database is ready.
            this.loginAttemptLogger.LogAttempt(new LoginAttemptLogParameters
            {
                Reason = LoginAttemptLog.Reason.Successful,
                StaffUserId = user.StaffUserId,
            });

            Log.InfoFormat("Logged in as staff user '{0}'.", user.StaffUserId);
            return Task.FromResult(AuthenticationManager.LoginResult.Success);
        }

        public void Logout()
        {
            // Only the identity is cleared, because a standalone machine has no tokens to throw
            // away.
            SilhouetteIdentity.Current = null;
        }

        /// <summary>
        /// A standalone machine talks to no server, so there is never an access token.
        /// </summary>
        public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// There is no browser sign-in to reopen.
        /// </summary>
        public bool ReopenBrowser()
        {
            return false;
        }
    }
}
