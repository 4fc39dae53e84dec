/*
 * Runs the desktop OIDC sign-in and token refresh against an authority read from the client
 * configuration service. One OidcClient is built lazily on first use and then reused. If it cannot
 * be built, the failure is logged and returned as an error result carrying
 * ErrorCreatingOidcClientMessage instead of being thrown. A login prepares an authorize request,
 * opens its start URL in the system browser through the process proxy, and waits on a named pipe
 * named after the request's state value. OidcCallbackHandler forwards the redirect into that pipe,
 * and the raw response is handed back to the OidcClient to process.
 */
namespace Silhouette.Connect.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;
    using IdentityModel.Client;
    using IdentityModel.OidcClient;
    using IdentityModel.OidcClient.Results;
    using log4net;
    using Microsoft.Extensions.Logging;
    using Silhouette.Api.ClientConfiguration;
    using Silhouette.Connect.Infrastructure.Logging;
    using Silhouette.Connect.Services;
    using Silhouette.Shared.Diagnostics;

    public class AuthenticationClient : IAuthenticationClient
    {
        /// <summary>
        /// AuthenticationManager compares login errors against this exact text to report the
        /// central server as unreachable.
        /// </summary>
        public const string ErrorCreatingOidcClientMessage = "Error creating OIDC client";
        private static readonly ILog Log = LogManager.GetLogger(typeof(AuthenticationClient));

        private readonly IClientConfigurationService clientConfigurationService;
        private readonly IProcessProxy processProxy;
        private readonly IActivateSilhouetteConnectWindow activateSilhouetteConnectWindow;
        /// <summary>
        /// Guards creation of oidcClient; once set, the field is not replaced, so later reads skip
        /// the lock.
        /// </summary>
        private readonly object clientLock = new object();
        private OidcClient oidcClient;

        public AuthenticationClient(IClientConfigurationService clientConfigurationService, IProcessProxy processProxy, IActivateSilhouetteConnectWindow activateSilhouetteConnectWindow)
        {
            this.clientConfigurationService = clientConfigurationService ?? throw new ArgumentNullException(nameof(clientConfigurationService));
            this.processProxy = processProxy ?? throw new ArgumentNullException(nameof(processProxy));
            this.activateSilhouetteConnectWindow = activateSilhouetteConnectWindow ?? throw new ArgumentNullException(nameof(activateSilhouetteConnectWindow));
        }

        /// <summary>
        /// Set only while LoginAsync is waiting for the browser, so ReopenBrowser can open the same
        /// URL again.
        /// </summary>
        public string CurrentStartUrl { get; private set; }

        public async Task<LoginResult> LoginAsync(string loginHint, CancellationToken cancellationToken)
        {
            Parameters extraParameters = null;
            // A null or empty hint sends no login_hint parameter at all.
            if (!string.IsNullOrEmpty(loginHint))
            {
                extraParameters = new Parameters();
                extraParameters.Add("login_hint", loginHint);
            }

            OidcClient client;

            try
            {
                client = await this.GetClient(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error("Error creating OIDC client. Verify SilhouetteCentral is running correctly.", exception);
                return new LoginResult(ErrorCreatingOidcClientMessage);
            }

            Log.Debug("Preparing client for login");
            // Exceptions from preparing the request or processing the response are not caught here
            // and reach the caller.
            AuthorizeState state = await client.PrepareLoginAsync(extraParameters, cancellationToken).ConfigureAwait(false);

            // The pipe is named after the state value, so the callback process can find it from
            // the redirect alone.
            var callbackManager = new CallbackManager(state.State);

            this.CurrentStartUrl = state.StartUrl;

            string result;

            try
            {
                Log.Info("Starting system browser.");
                processProxy.Start(state.StartUrl);

                Log.Debug("Waiting for response from system browser.");
                result = await callbackManager.RunServer(cancellationToken).ConfigureAwait(false);
                // Reached only once a response arrives; cancellation leaves the window where it
                // is.
                this.activateSilhouetteConnectWindow.BringSilhouetteConnectToForeground();
            }
            finally
            {
                // Cleared even on cancellation or failure, so a stale URL cannot be reopened.
                this.CurrentStartUrl = null;
            }

            Log.Debug("Received result from system browser.");

            LoginResult loginResult = await client.ProcessResponseAsync(result, state, cancellationToken: cancellationToken).ConfigureAwait(false);

            Log.DebugFormat("Processed result received from system browser. IsError: '{0}', Error: '{1}'", loginResult.IsError, loginResult.Error);

            return loginResult;
        }

        public async Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ArgumentException("Refresh token not provider", nameof(refreshToken));
            }

            OidcClient client;

            try
            {
                client = await this.GetClient(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error("Error creating OIDC client. Verify SilhouetteCentral is running correctly.", exception);
                return new RefreshTokenResult
                {
                    Error = ErrorCreatingOidcClientMessage,
                };
            }

            // Refusals from the token endpoint come back as IsError on the result, which
            // AuthenticationManager checks.
            RefreshTokenResult refreshTokenResult = await client.RefreshTokenAsync(refreshToken, cancellationToken: cancellationToken).ConfigureAwait(false);

            return refreshTokenResult;
        }

        private async Task<OidcClient> GetClient(CancellationToken cancellationToken)
        {
            // The authority is fetched before taking the lock because await cannot run inside a
            // lock block. Concurrent first callers may each fetch it, but the inner null check
            // means only one client is built. If fetching throws, the field stays null and the
            // next call tries again.
            if (this.oidcClient == null)
            {
                var redirectUri = "SilhouetteConnect://oauthredirect";

                var oidcAuthority = await this.GetOidcAuthority(cancellationToken).ConfigureAwait(false);

                Log.Debug("Locking clientLock...");
                lock (this.clientLock)
                {
                    Log.Debug("clientLock lock acquired.");
                    if (this.oidcClient == null)
                    {
                        Log.Debug("Creating new oidcClient");
                        // offline_access in the scope asks the server for a refresh token, which
                        // RefreshTokenAsync later relies on.
                        var options = new OidcClientOptions
                        {
                            Authority = oidcAuthority,
                            ClientId = "silhouette_connect",
                            Scope = "openid profile offline_access api sync",
                            RedirectUri = redirectUri,
                        };

                        // Removing aud from the filtered claims keeps the audience claim in the
                        // resulting user principal.
                        options.LoggerFactory.AddProvider(new Log4NetProvider());
                        options.FilteredClaims.Remove("aud");

                        this.oidcClient = new OidcClient(options);
                    }
                }
            }

            return this.oidcClient;
        }

        /// <summary>
        /// Gets the OIDC authority from the client configuration.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The OIDC authority URI in lower case.</returns>
        private async Task<string> GetOidcAuthority(CancellationToken cancellationToken)
        {
            var clientConfiguration = await this.clientConfigurationService.GetClientConfiguration(cancellationToken).ConfigureAwait(false);
            Log.InfoFormat("OIDCAuthority: '{0}'", clientConfiguration.OpenIdConnectAuthority);

            return clientConfiguration.OpenIdConnectAuthority.ToLowerInvariant();
        }
    }
}
