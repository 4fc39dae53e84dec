/*
 * Decides how the app gets a signed-in user and a usable access token, trying memory first, then
 * persisted tokens, then a refresh, then an interactive browser login through
 * IAuthenticationClient. Login and token fetching share one static semaphore, so across all
 * instances only one of them runs the login or refresh path at a time. A successful path leaves
 * the user's claims in SilhouetteIdentity.Current and the tokens both in the tokens field and in
 * the persisted store; the access token itself is never persisted. A login can still end in
 * SyncRequired when the local database is missing or lacks the user.
 */
namespace Silhouette.Connect.Authentication
{
    using System;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;
    using IdentityModel.OidcClient.Results;
    using log4net;
    using NodaTime;
    using Silhouette.Common.EventAggregation;
    using Silhouette.Connect.Infrastructure.Logging;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Framework;
    using Silhouette.DataAccess.Repositories;
    using Silhouette.Shared.Diagnostics;
    using Silhouette.Shared.Security;

    public class AuthenticationManager : IAuthenticationManager
    {
        /// <summary>
        /// An access token counts as usable only while it has more than this much life left, so a
        /// token expiring in 50 seconds is already treated as expired.
        /// </summary>
        public static readonly Duration AccessTokenTolerance = Duration.FromSeconds(60);
        private static readonly ILog Log = LogManager.GetLogger("AuthenticationManager");

        private readonly IAuthenticationClient authenticationClient;
        private readonly IClock clock;
        private readonly IEventAggregator eventAggregator;
        private readonly IConfigurationRepository configurationRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IProcessProxy processProxy;
        private readonly ITokenPersistenceService tokenPersistenceService;
        private readonly ILoginAttemptLogger loginAttemptLogger;
        /// <summary>
        /// Static, so it is shared by all instances, and SemaphoreSlim is not re-entrant: code
        /// holding it must call DoLoginAsync, never LoginAsync or GetAccessTokenAsync.
        /// </summary>
        private static readonly SemaphoreSlim LockObject = new SemaphoreSlim(1);
        /// <summary>
        /// Tokens for the current session; after a persisted login this holds no access token and
        /// an expiry of Instant.MinValue, so the first GetAccessTokenAsync must refresh.
        /// </summary>
        private Tokens tokens;

        /// <summary>
        /// Replaceable check for whether the local database exists, consulted before any staff user
        /// lookup.
        /// </summary>
        public Func<bool> DatabaseInitialised { get; set; } = () => DatabaseInitialiser.Initialised;

        public AuthenticationManager(
            IAuthenticationClient authenticationClient,
            IClock clock,
            IEventAggregator eventAggregator,
            IConfigurationRepository configurationRepository,
            IStaffUserRepository staffUserRepository,
            IProcessProxy processProxy,
            ITokenPersistenceService tokenPersistenceService,
            ILoginAttemptLogger loginAttemptLogger)
        {
            this.authenticationClient = authenticationClient ?? throw new ArgumentNullException(nameof(authenticationClient));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.processProxy = processProxy ?? throw new ArgumentNullException(nameof(processProxy));
            this.tokenPersistenceService = tokenPersistenceService ?? throw new ArgumentNullException(nameof(tokenPersistenceService));
            this.loginAttemptLogger = loginAttemptLogger ?? throw new ArgumentNullException(nameof(loginAttemptLogger));
        }

        public enum LoginResult
        {
            Success,
            SilhouetteCentralNotReachable,
            SilhouetteTokenServiceNotReachable,
            Timeout,
            Failed,
            SyncRequired,
            Cancelled,
        }

        public async Task<LoginResult> LoginAsync(CancellationToken cancellationToken)
        {
            Log.Info("Logging in.");
            await LockObject.WaitAsync(cancellationToken);

            try
            {
                return await this.DoLoginAsync(cancellationToken);
            }
            finally
            {
                LockObject.Release();
            }
        }

        /// <summary>
        /// Deletes the persisted tokens as well as the in-memory ones, so the next login cannot
        /// reuse them offline.
        /// </summary>
        public void Logout()
        {
            tokenPersistenceService.ClearPersistedTokens();
            this.tokens = null;
            SilhouetteIdentity.Current = null;
        }

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            // Fast path taken without the semaphore; it reads the in-memory tokens, or the
            // persisted ones when none are loaded.
            var (accessToken, refreshToken) = this.GetStoredAccessToken();

            if (accessToken != null)
            {
                Log.Debug("Using stored access token.");
                return accessToken;
            }

            await LockObject.WaitAsync(cancellationToken);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                (accessToken, refreshToken) = this.GetStoredAccessToken();

                // Checked again after waiting, because another caller may have refreshed while
                // this one was blocked.
                if (accessToken != null)
                {
                    return accessToken;
                }

                if (refreshToken != null)
                {
                    try
                    {
                        var refreshTokenResult = await authenticationClient.RefreshTokenAsync(refreshToken, cancellationToken).ConfigureAwait(false);

                        // On success the refresh result replaces all tokens, including the refresh
                        // token it returns, and resets IssuedAt for the offline window.
                        if (refreshTokenResult.IsError == false)
                        {
                            Log.Debug("Successfully used refresh token to get new access token.");
                            var accessTimeExpiration = Instant.FromDateTimeOffset(refreshTokenResult.AccessTokenExpiration);
                            this.tokens = new Tokens(refreshTokenResult.AccessToken, accessTimeExpiration, refreshTokenResult.RefreshToken, refreshTokenResult.IdentityToken, clock.GetCurrentInstant());
                            this.StoreTokens(this.tokens);
                            return this.tokens.AccessToken;
                        }

                        Log.InfoFormat("Error using refresh token: '{0}'", refreshTokenResult.Error);
                    }
                    catch (InvalidOperationException exception)
                    {
                        Log.Error(exception.Message);
                    }
                }
                else
                {
                    Log.Debug("Refresh token was null. Requiring user to login to get access token.");
                }

                // The previous identity and tokens are kept so that a failed interactive login can
                // restore the user and their identity token.
                var originalCredentials = SilhouetteIdentity.Current;
                var originalTokens = this.tokens;
                // Clearing the persisted tokens first means DoLoginImplAsync cannot fall back to
                // them and must go to the browser.
                tokenPersistenceService.ClearPersistedTokens();

                var result = await this.DoLoginAsync(cancellationToken);
                if (result == LoginResult.Success)
                {
                    return this.tokens.AccessToken;
                }

                SilhouetteIdentity.Current = originalCredentials;
                // After a failure only the identity token is written back, so the refresh token is
                // gone and the next call goes straight to a browser login.
                this.tokens = null;

                // Restore original identity token
                tokenPersistenceService.PersistTokens(new PersistedTokens { IdentityToken = originalTokens?.IdentityToken });
                Log.WarnFormat("Login failed. Result: '{0}'", result);
                return null;
            }
            finally
            {
                LockObject.Release();
            }
        }

        /// <summary>
        /// Works only while AuthenticationClient.LoginAsync is waiting for the browser; otherwise
        /// CurrentStartUrl is null and false is returned.
        /// </summary>
        public bool ReopenBrowser()
        {
            var startUrl = this.authenticationClient.CurrentStartUrl;
            if (!string.IsNullOrEmpty(startUrl))
            {
                Log.Info("Reopening browser on user request.");
                this.processProxy.Start(startUrl);
                return true;
            }

            Log.Warn("Ignoring user request to open browser as request has timed out.");
            return false;
        }

        /// <summary>
        /// With no persisted tokens, or if reading them fails, this returns Instant.MinValue, which
        /// is earlier than any real login.
        /// </summary>
        public Instant GetLastOnlineLogin()
        {
            var persistedTokens = this.GetPersistedTokens();
            return persistedTokens?.IssuedAt ?? Instant.MinValue;
        }

        /// <summary>
        /// Turns exceptions from a login attempt into a LoginResult, so a login never throws to
        /// LoginAsync or GetAccessTokenAsync. Cancellation and timeouts both map to Cancelled, and
        /// any other unlisted error is reported as SilhouetteTokenServiceNotReachable.
        /// </summary>
        private async Task<LoginResult> DoLoginAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await this.DoLoginImplAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Login was cancelled/timed out.");
                return LoginResult.Cancelled;
            }
            catch (InvalidAuthenticatedUserException invalidAuthenticatedUserException)
            {
                Log.Error("Error setting user claims.", invalidAuthenticatedUserException);
                // A user whose claims cannot be applied is fully logged out, persisted tokens
                // included.
                this.Logout();
                return LoginResult.Failed;
            }
            catch (ApiException apiException)
            {
                Log.Error("Unable to get configuration data from SilhouetteCentral", apiException);
                return LoginResult.SilhouetteCentralNotReachable;
            }
            catch (Exception exception)
            {
                Log.Error("Error logging into SilhouetteTokenServer", exception);
                return LoginResult.SilhouetteTokenServiceNotReachable;
            }
        }

        private async Task<LoginResult> DoLoginImplAsync(CancellationToken cancellationToken)
        {
            // Read before the identity is cleared: the user name becomes the browser login hint,
            // and the id decides whether a persisted login records a new attempt.
            var currentUserName = this.GetCurrentUserNameOrNull();
            var currentUserId = SilhouetteIdentity.Current?.GetStaffUserId();

            // Force cleaning of anything that's currently loaded.
            this.tokens = null;
            SilhouetteIdentity.Current = null;

            // Only use persisted login if the database exists and it corresponds to the latest synced user
            var persistedTokens = this.GetPersistedTokens();
            if (persistedTokens != null)
            {
                var claimsPrincipal = persistedTokens.GetClaimsPrincipalFromIdentityToken();
                var persistedUserId = claimsPrincipal?.GetStaffUserId();

                // Persisted tokens are reused only when they name a staff user, that user is in
                // the local database, and the offline window has not run out; otherwise they are
                // deleted.
                if (persistedUserId != null && !this.IsSyncRequired(persistedUserId.Value) && !this.OfflineModeTimedOut(persistedTokens.IssuedAt))
                {
                    Log.Info("Logging on using persisted credentials.");
                    this.tokens = persistedTokens;
                    SilhouetteIdentity.Current = claimsPrincipal;
                    // Logging the same user in again from persisted tokens is not recorded as a
                    // new login attempt.
                    if (currentUserId != persistedUserId)
                    {
                        loginAttemptLogger.LogAttempt(new LoginAttemptLogParameters
                        {
                            Reason = LoginAttemptLog.Reason.Successful,
                            StaffUserId = persistedUserId.Value,
                        });
                    }
                }
                else
                {
                    Log.Info("Clearing persisted tokens.");
                    tokenPersistenceService.ClearPersistedTokens();
                }
            }

            // The persisted path counts only when both the tokens and the identity are set;
            // otherwise an interactive login runs.
            if (this.tokens == null || SilhouetteIdentity.Current == null)
            {
                var loginOnlineResult = await this.LoginOnlineAsync(currentUserName, cancellationToken);
                if (loginOnlineResult != LoginResult.Success)
                {
                    return loginOnlineResult;
                }
            }

            var staffUserId = SilhouetteIdentity.Current?.GetStaffUserId();
            if (staffUserId == null)
            {
                Log.Warn("Invalid credentials - no user id.");
                return LoginResult.Failed;
            }

            Log.InfoFormat("Successfully logged in to SilhouetteTokenService. User: '{0}'", staffUserId.Value);

            // Checked again after an online login, which can succeed and store tokens for a user
            // the local database does not yet have. The caller then gets SyncRequired, and
            // authorization claims are not set.
            if (this.IsSyncRequired(staffUserId.Value))
            {
                return LoginResult.SyncRequired;
            }

            SilhouetteIdentity.Current.SetSilhouetteAuthorizationClaims();
            return LoginResult.Success;
        }

        private bool IsSyncRequired(Guid userId)
        {
            // Without a database no user can be looked up, so every login needs a sync.
            if (!this.DatabaseInitialised())
            {
                Log.InfoFormat("No database present. SyncRequired.");
                return true;
            }

            var storedUser = this.staffUserRepository.Get(userId);
            if (storedUser == null)
            {
                Log.InfoFormat("User is not in the local database. SyncRequired.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The hours elapsed since the tokens were issued, fractions included, are compared with
        /// the configured maximum. For example, tokens issued 10.5 hours ago with a setting of 8
        /// give 10.5 &gt; 8, so the window has run out. A missing or non-numeric setting parses to
        /// 0, so any time past issue counts as timed out.
        /// </summary>
        private bool OfflineModeTimedOut(Instant tokenIssuedAt)
        {
            var duration = this.clock.GetCurrentInstant().Minus(tokenIssuedAt);
            var configuration = this.configurationRepository.GetByName("login.connect-max-offline-time");
            int.TryParse(configuration?.Value, out int maxOfflineModeHours);
            return duration.TotalHours > maxOfflineModeHours;
        }

        private async Task<LoginResult> LoginOnlineAsync(string userName, CancellationToken cancellationToken)
        {
            Log.Info("Logging in to token server");
            // The started and completed events bracket the browser wait; completed is published
            // even when the login throws, with false for success.
            this.eventAggregator.Publish<OnlineLoginStartedEvent>();
            IdentityModel.OidcClient.LoginResult result = null;

            try
            {
                result = await this.authenticationClient.LoginAsync(userName, cancellationToken);
            }
            finally
            {
                this.eventAggregator.Publish(new OnlineLoginCompletedEvent(result?.IsError == false));
            }

            if (result.IsError)
            {
                // This text marks AuthenticationClient's failure to build its OIDC client, which
                // is reported as the central server being unreachable.
                if (result.Error == AuthenticationClient.ErrorCreatingOidcClientMessage)
                {
                    return LoginResult.SilhouetteCentralNotReachable;
                }

                Log.WarnFormat("Login failed: '{0}'", result.Error);
                return LoginResult.Failed;
            }

            // A login without a staff user id is still stored here, but DoLoginImplAsync then
            // returns Failed for it.
            var staffUserId = result.User.GetStaffUserId();
            if (staffUserId != null)
            {
                loginAttemptLogger.LogAttempt(new LoginAttemptLogParameters
                {
                    Reason = LoginAttemptLog.Reason.Successful,
                    StaffUserId = staffUserId.Value,
                });
            }
            else
            {
                Log.Error("No StaffUserId found in successful login attempt");
            }

            var accessTimeExpiration = Instant.FromDateTimeOffset(result.AccessTokenExpiration);
            SilhouetteIdentity.Current = result.User;
            this.tokens = new Tokens(result.AccessToken, accessTimeExpiration, result.RefreshToken, result.IdentityToken, clock.GetCurrentInstant());
            this.StoreTokens(this.tokens);
            return LoginResult.Success;
        }

        /// <summary>
        /// Only a local user's name is returned, so a login hint is sent only for local accounts in
        /// an initialised database.
        /// </summary>
        private string GetCurrentUserNameOrNull()
        {
            var staffUserId = SilhouetteIdentity.Current?.GetStaffUserId();
            if (staffUserId != null && this.DatabaseInitialised())
            {
                var storedUser = this.staffUserRepository.Get(staffUserId.Value);
                if (storedUser != null && storedUser.IsLocalUser)
                {
                    return storedUser.UserName;
                }
            }

            return null;
        }

        private (string AccessToken, string RefreshToken) GetStoredAccessToken()
        {
            // In-memory tokens take priority; the persisted fallback has no access token, so from
            // it only a refresh token can be returned.
            var tok = this.tokens ?? this.GetPersistedTokens();

            if (tok == null)
            {
                Log.Debug("No tokens current stored");
                return (null, null);
            }

            // A token is valid only if now plus the 60-second tolerance is still before expiry;
            // the Instant.MinValue expiry on persisted tokens always fails this.
            if (clock.GetCurrentInstant().Plus(AccessTokenTolerance) < tok.AccessTimeExpiration)
            {
                return (tok.AccessToken, tok.RefreshToken);
            }

            Log.Debug("Access token has expired. Returning refresh token.");
            return (null, tok.RefreshToken);
        }

        /// <summary>
        /// Storage failures are only logged; the in-memory tokens stay in use for this session.
        /// </summary>
        private void StoreTokens(Tokens tokensToStore)
        {
            try
            {
                tokenPersistenceService.PersistTokens(new PersistedTokens
                {
                    IdentityToken = tokensToStore.IdentityToken,
                    RefreshToken = tokensToStore.RefreshToken,
                    IssuedAt = tokensToStore.IssuedAt,
                });
            }
            catch (Exception exception)
            {
                Log.Warn("Failed to store tokens.", exception);
            }
        }

        /// <summary>
        /// Unreadable or undecryptable storage is treated the same as no stored tokens.
        /// </summary>
        private Tokens GetPersistedTokens()
        {
            try
            {
                var persistedTokens = tokenPersistenceService.ReadPersistedTokens();
                if (persistedTokens == null)
                {
                    return null;
                }

                // The access token is null and the expiry is Instant.MinValue, since only the
                // refresh and identity tokens are persisted.
                return new Tokens(null, Instant.MinValue, persistedTokens.RefreshToken, persistedTokens.IdentityToken, persistedTokens.IssuedAt);
            }
            catch (Exception exception)
            {
                Log.Error("Failed to get persisted tokens from store", exception);
                return null;
            }
        }
    }
}
