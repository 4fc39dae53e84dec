/*
 * Sends feature extraction and feature matching requests to a remote modelling service over HTTP,
 * and pings it. The two call methods and Ping each read the service URL from a lazily loaded
 * Mobile3D configuration group, get a bearer token through GetToken, and build a request with
 * GetRequestMessage. The call methods then hand their byte payloads to CallAPI, which sends them
 * as multipart form data. GetToken tries the stored authentication certificates in State order and
 * asks MSAL for a client-credentials token with each until one succeeds. TryGetToken promotes a
 * pending certificate once it has produced a token.
 */
using log4net;
using Microsoft.Identity.Client;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.Camera;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Silhouette.Api.StructureFromMotion.AzureSurfaceModellingAPI
{
    public class SfmApiCaller : ISfmApiCaller
    {
        #region Fields

        private readonly IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Loaded from the repository only when first needed and then kept by this instance; every
        /// lookup by setting name below goes through it.
        /// </summary>
        private readonly Lazy<IEnumerable<Configuration>> mobile3DConfiguration;
        private readonly IAuthenticationCertificateRepository authenticationCertificateRepository;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SfmApiCaller));

        #endregion

        #region Constructor

        public SfmApiCaller(IHttpClientFactory httpClientFactory, IConfigurationRepository configurationRepository, IAuthenticationCertificateRepository authenticationCertificateRepository)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));

            this.authenticationCertificateRepository = authenticationCertificateRepository ??
                                                       throw new ArgumentNullException(nameof(authenticationCertificateRepository));

            var mobile3DConfigurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));

            this.mobile3DConfiguration = new Lazy<IEnumerable<Configuration>>(() =>
                mobile3DConfigurationRepository.GetGroup(ConfigurationConstants.ConfigurationGroup.Mobile3D));
        }

        #endregion

        #region CallFeatureExtraction

        /// <summary>
        /// Posts one image for feature extraction. The query string carries clientId, imageSetId
        /// and imageIndex. The body holds the image bytes and, when modellingOverrides has
        /// non-whitespace text, a UTF-8 copy of that text as a second part.
        /// </summary>
        public async Task<HttpResponseMessage> CallFeatureExtraction(string clientId, Guid imageSetId, int imageIndex, byte[] imageContent, string modellingOverrides = null)
        {
            // SingleOrDefault yields null when the setting is absent and throws
            // InvalidOperationException when two entries share the name.
            var serviceUrl = this.mobile3DConfiguration.Value.SingleOrDefault(
                    cfg => cfg.Name == "3d-mobile.processing-service.url")
                ?.Value;

            var accessToken = await this.GetToken();
            const string webapiUrl = "{0}/v2.0/modelling/extract/?clientId={1}&imageSetId={2}&imageIndex={3}";
            // string.Format fills the placeholders in order; the Guid is written in its default
            // hyphenated form.
            var url = string.Format(webapiUrl, serviceUrl, clientId, imageSetId, imageIndex);
            var message = this.GetRequestMessage(HttpMethod.Post, url, accessToken, "application/octet-stream");
            var filesParameters = new List<(string parameterName, byte[] fileContent)>
            {
                ("image", imageContent)
            };

            if (!string.IsNullOrWhiteSpace(modellingOverrides))
            {
                filesParameters.Add(("processingOverrides", System.Text.Encoding.UTF8.GetBytes(modellingOverrides)));
            }

            Log.Debug($"calling feature extraction, url: {url}...");
            return await CallAPI(message, filesParameters).ConfigureAwait(false);
        }

        #endregion

        #region CallFeatureMatching

        /// <summary>
        /// Posts the fiducial file plus every feature database for matching. The rotation enum is
        /// sent as its integer value. The diameter is formatted with the current culture, so 12.5
        /// becomes 12,5 under a culture that uses a decimal comma.
        /// </summary>
        public async Task<HttpResponseMessage> CallFeatureMatching(string clientId, Guid imageSetId, decimal fiducialDiameter, byte[] fiducialFile,
            CameraParameters.RotationDegrees mainImageRotation, IEnumerable<byte[]> databasesContent, string modellingOverrides = null)
        {
            var serviceUrl = this.mobile3DConfiguration.Value.SingleOrDefault(
                    cfg => cfg.Name == "3d-mobile.processing-service.url")
                ?.Value;

            var accessToken = await this.GetToken();
            const string webapiUrl = "{0}/v2.0/modelling/match/?clientId={1}&imageSetId={2}&fiducialDiameter={3}&mainImageRotation={4}";
            var url = string.Format(webapiUrl, serviceUrl, clientId, imageSetId, fiducialDiameter, (int)mainImageRotation);
            var message = this.GetRequestMessage(HttpMethod.Post, url, accessToken, "application/octet-stream");

            // The capacity is one slot per database plus one for the fiducial part, which always
            // comes first. With two databases and overrides, the parts are fiducialLocation,
            // featuresDbs, featuresDbs and processingOverrides.
            var filesParameters = new List<(string parameterName, byte[] fileContent)>(databasesContent.Count() + 1)
            {
                ("fiducialLocation", fiducialFile)
            };

            foreach (var databaseContent in databasesContent)
            {
                filesParameters.Add(("featuresDbs", databaseContent));
            }

            if (!string.IsNullOrWhiteSpace(modellingOverrides))
            {
                filesParameters.Add(("processingOverrides", System.Text.Encoding.UTF8.GetBytes(modellingOverrides)));
            }

            Log.Debug($"calling feature matching, url: {url}...");
            return await CallAPI(message, filesParameters).ConfigureAwait(false);
        }

        #endregion

        #region Ping

        /// <summary>
        /// Checks that the service answers and returns its version text. Every failure inside the
        /// try is caught: token failures map to Authentication or Credentials, and all others map
        /// to Connection. The message is kept in ErrorMessage.
        /// </summary>
        public async Task<PingResult> Ping()
        {
            try
            {
                var serviceUrl = this.mobile3DConfiguration.Value.SingleOrDefault(
                        cfg => cfg.Name == "3d-mobile.processing-service.url")
                    ?.Value;

                // Passing true orders certificates ascending by State instead of descending. A
                // pending certificate that succeeds here is promoted as a side effect of pinging.
                var accessToken = await this.GetToken(true);
                const string webapiUrl = "{0}/ping";
                var url = string.Format(webapiUrl, serviceUrl);
                var message = this.GetRequestMessage(HttpMethod.Get, url, accessToken, "application/json");
                var httpClient = this.httpClientFactory.CreateClient();
                var response = await httpClient.SendAsync(message).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync();
                // A non-success status becomes a plain Exception, so the general catch below
                // reports it as a Connection error with the status and body in the message.
                if (!response.IsSuccessStatusCode)
                {
                    var errorMessage = $"Error executing ping. Status Code: {response.StatusCode}. Content: {content}";
                    throw new Exception(errorMessage);
                }

                // Quote characters at either end of the body are stripped, so a body of "1.4" with
                // quotes becomes 1.4.
                return new PingResult
                {
                    Version = content.Trim('\"')
                };
            }
            catch (TokenException e)
            {
                // An MSAL service error with HTTP 401 is reported as Authentication. Any other
                // token failure is reported as Credentials, including having no stored
                // certificates.
                var errorType = (e.InnerException as MsalServiceException)?.StatusCode == 401
                    ? PingErrorType.Authentication
                    : PingErrorType.Credentials;
                Log.Error($"Error getting Azure token: {e.Message}, Ping error type: {errorType}");
                return new PingResult()
                {
                    ErrorMessage = e.Message,
                    PingErrorType = errorType
                };
            }
            catch (Exception ex)
            {
                // For the non-success status thrown above there is no inner exception, so that
                // exception's own message is returned.
                var innerException = ex.InnerException ?? ex; //if there isn't an inner exception, the current error is the most important
                Log.Error("Error pinging SFM service:", innerException);
                return new PingResult()
                {
                    ErrorMessage = innerException.Message,
                    PingErrorType = PingErrorType.Connection
                };
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a multipart body from the parts in list order and sends it with a 20-minute
        /// timeout. The form content is disposed when the using block ends, after the response has
        /// arrived.
        /// </summary>
        private async Task<HttpResponseMessage> CallAPI(HttpRequestMessage request, IEnumerable<(string parameterName, byte[] fileContent)> filesParameters)
        {
            using (var formData = new MultipartFormDataContent())
            {
                var counter = 0;

                foreach (var (parameterName, fileContent) in filesParameters)
                {
                    // Each part gets a file name from a running counter, so the parts are named 0,
                    // 1, 2 and so on in the order they were added.
                    formData.Add(new ByteArrayContent(fileContent), parameterName, $"{counter++}");
                }

                request.Content = formData;
                var httpClient = this.httpClientFactory.CreateClient();

                // HttpClient rejects a Timeout change after its first request has started. The
                // client here comes fresh from the factory, so setting it is allowed.
                if (httpClient.Timeout.TotalMinutes != 20)
                {
                    httpClient.Timeout = TimeSpan.FromMinutes(20);
                }

                return await httpClient.SendAsync(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Adds a bearer Authorization header and asks for mediaType in Accept; the Any check keeps
        /// the same media type from being listed twice.
        /// </summary>
        private HttpRequestMessage GetRequestMessage(HttpMethod method, string webApiUrl, string accessToken, string mediaType)
        {
            var request = new HttpRequestMessage(method, webApiUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", accessToken);

            if (!request.Headers.Accept.Any(m => m.MediaType == mediaType))
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
            }

            return request;
        }

        #endregion

        /// <summary>
        /// Returns an access token from the first stored certificate that works. Certificates are
        /// ordered descending by State by default and ascending when tryPendingCertificateFirst is
        /// set. A failure on any certificate but the last is ignored and the next one is tried; the
        /// last failure is wrapped in TokenException. For example, with A then B queued, if A
        /// throws and B succeeds, B's token is returned and A's error is dropped.
        /// </summary>
        public async Task<string> GetToken(bool tryPendingCertificateFirst = false)
        {
            var certificates = this.authenticationCertificateRepository.GetCurrent();
            // With no certificate no token can be requested, so this is thrown as a
            // TokenException, which Ping maps to a Credentials error.
            if (!certificates.Any())
            {
                throw new TokenException(new System.Configuration.ConfigurationErrorsException("No authentication certificates available."));
            }

            var scope = this.mobile3DConfiguration.Value.SingleOrDefault(
                    cfg => cfg.Name == "3d-mobile.processing-service.token-scope")
                ?.Value;

            var authority = this.mobile3DConfiguration.Value.SingleOrDefault(
                    cfg => cfg.Name == "3d-mobile.processing-service.authority-url")
                ?.Value;

            var clientId = this.mobile3DConfiguration.Value.SingleOrDefault(
                    cfg => cfg.Name == "3d-mobile.processing-service.client-id")
                ?.Value;

            // Scope, authority and client ID are read on every call from the cached configuration;
            // a single scope is requested.
            var scopes = new string[] { scope };

            var certificateQueue = new Queue<AuthenticationCertificate>(tryPendingCertificateFirst
                ? certificates.OrderBy(x => x.State)
                : certificates.OrderByDescending(x => x.State));

            while (certificateQueue.Any())
            {
                var certificate = certificateQueue.Dequeue();

                try
                {
                    var accessToken = await TryGetToken(clientId, authority, scopes, certificate);
                    return accessToken;
                }
                catch (Exception ex)
                {
                    if (certificateQueue.Any())
                    {
                        continue;
                    }

                    throw new TokenException(ex);
                }
            }

            throw new TokenException(new System.Configuration.ConfigurationErrorsException("No authentication certificate available."));
        }

        /// <summary>
        /// Builds a new MSAL confidential client for this certificate and requests an app-only
        /// token for the scopes. The X509Certificate2 is loaded from the stored bytes and disposed
        /// once the request completes. If the token is non-empty and the certificate is still
        /// Pending, the repository promotes it, so a pending certificate becomes active only after
        /// it has produced a token.
        /// </summary>
        private async Task<string> TryGetToken(string clientId, string authority, string[] scopes, AuthenticationCertificate certificate)
        {
            AuthenticationResult authenticationResult;
            using (var x509Certificate = new X509Certificate2(certificate.Data))
            {
                var client = ConfidentialClientApplicationBuilder.Create(clientId)
                    .WithAuthority(new Uri(authority), true)
                    .WithCertificate(x509Certificate)
                    .Build();

                authenticationResult = await client.AcquireTokenForClient(scopes).ExecuteAsync();
            }

            if (!authenticationResult.AccessToken.IsNullOrEmpty() && (certificate.State == CertificateState.Pending))
            {
                authenticationCertificateRepository.PromotePendingCertificate(certificate.Id);
            }

            return authenticationResult.AccessToken;
        }
    }
}
