/*
 * Sends one sync request to the central service over SOAP and reduces the reply to a step result.
 * Login and Process both pass their message to ProcessImpl, which serialises it, fetches an access
 * token and calls the web service asynchronously, with cancellation aborting the call. ProcessImpl
 * then deserialises the response, and MapErrorCodeToSyncStepResult turns the reply's error code,
 * or the lack of any reply, into a SyncStepResult. Login also treats a successful reply that names
 * an upgrade download as an upgrade that cannot be performed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Connect.Authentication;
using Silhouette.Synchronisation;
using Silhouette.Synchronisation.DataTypes;
using static Silhouette.Synchronisation.DataTypes.TransportErrors;

namespace Silhouette.Connect.Sync.SoapServices
{
    public class SyncSoapService : ISyncSoapService
    {
        private readonly IAuthenticationManager authenticationManager;

        public SyncSoapService(
            IAuthenticationManager authenticationManager)
        {
            this.authenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
        }

        /// <summary>
        /// Only the step result and, for upgrades, the server's custom download message are passed
        /// back; the reply body is otherwise dropped.
        /// </summary>
        public async Task<SyncLoginResult> Login(SyncConnectionDetails syncConnectionDetails, ContactMessage message, CancellationToken cancellationToken)
        {
            var (result, reply) = await ProcessImpl(syncConnectionDetails, message, cancellationToken);
            if (result == SyncStepResult.Succeeded)
            {
                var confirmMessageReply = (ContactResponseMessage)reply;
                // A success reply that names a download package is turned into
                // UpgradeRequiredButNotPossible, so the caller is not told the login succeeded.
                if (!string.IsNullOrEmpty(confirmMessageReply.SyncCabDownloadName))
                {
                    return new SyncLoginResult(SyncStepResult.UpgradeRequiredButNotPossible, confirmMessageReply.SyncDownloadCustomMessage);
                }
            }

            return new SyncLoginResult(result, null);
        }

        /// <summary>
        /// Unlike Login, this hands the inner reply back with the result; the reply is null
        /// whenever the call or deserialisation failed.
        /// </summary>
        public async Task<SyncSoapServiceResult> Process(SyncConnectionDetails syncConnectionDetails, Inner message, CancellationToken cancellationToken)
        {
            var (result, reply) = await ProcessImpl(syncConnectionDetails, message, cancellationToken);
            return new SyncSoapServiceResult(result, reply);
        }

        private async Task<(SyncStepResult SyncStepResult, InnerReply InnerReply)> ProcessImpl(SyncConnectionDetails syncConnectionDetails, Inner message, CancellationToken cancellationToken)
        {
            var body = new Body
            {
                message = new Message
                {
                    inner = message
                }
            };
            var xmlIn = body.Serialise();

            cancellationToken.ThrowIfCancellationRequested();

            BodyReply reply = null;
            InnerReply innerReply = null;

            cancellationToken.ThrowIfCancellationRequested();
            var accessToken = await authenticationManager.GetAccessTokenAsync(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // A missing token is reported as IncorrectLogin, and no network call is made.
            if (accessToken == null)
            {
                return (SyncStepResult.IncorrectLogin, null);
            }

            using (var service = new ServiceView(syncConnectionDetails.SyncUrl.ToString(), syncConnectionDetails.ProxyUrl?.ToString()))
            {
                service.AccessToken = accessToken;

                // Cancelling the token aborts the request in flight; the registration is disposed
                // when the call completes, before the service itself is disposed.
                using (cancellationToken.Register(() =>
                {
                    service.Abort();
                }))
                {
                    // Adapts the Begin/End pair into an awaitable task; the end callback stores
                    // its results in the captured locals instead of returning them.
                    await Task.Factory.FromAsync<string>(service.BeginProcess, (asyncResult) =>
                    {
                        try
                        {
                            var response = service.EndProcess(asyncResult);
                            reply = BodyReply.Deserialise(response);
                            innerReply = reply.messageReply.innerReply;
                        }
                        catch
                        {
                            // If there was a communication error with Central, continue to indicate a inner reply wasn't received.
                            reply = null;
                            innerReply = null;
                        }
                    }, xmlIn, null);
                }
            }

            // An aborted call ends in the catch above with null replies; this check makes a
            // cancelled request surface as OperationCanceledException instead of being reported as
            // SilhouetteCentralUnreachable.
            cancellationToken.ThrowIfCancellationRequested();
            var result = MapErrorCodeToSyncStepResult(reply);
            return (result, innerReply);
        }

        private static SyncStepResult MapErrorCodeToSyncStepResult(BodyReply bodyReply)
        {
            SyncStepResult result;

            // Null means the request failed or the response could not be deserialised, which is
            // reported as SilhouetteCentralUnreachable.
            if (bodyReply == null)
            {
                Log.ErrorFormat("No valid response received.");
                return SyncStepResult.SilhouetteCentralUnreachable;
            }

            // Several codes collapse to Unsuccessful, including any code not listed, and both the
            // locked-out and disabled user codes become AccountDisabled.
            switch ((ErrorCode)bodyReply.ErrorCode)
            {
                case ErrorCode.Success:
                    result = SyncStepResult.Succeeded;
                    break;

                case ErrorCode.DatabaseUnavailable:
                    result = SyncStepResult.DownloadDatabaseFailed;
                    break;

                case ErrorCode.InvalidRequest:
                    result = SyncStepResult.Unsuccessful;
                    break;

                case ErrorCode.UserLockedOutException:
                case ErrorCode.UserDisabled:
                    result = SyncStepResult.AccountDisabled;
                    break;

                case ErrorCode.SynchronizationNotSupported:
                    result = SyncStepResult.UserDoesNotHaveSyncPermission;
                    break;

                case ErrorCode.AuthenticationFailed:
                    result = SyncStepResult.IncorrectLogin;
                    break;

                case ErrorCode.ConcurrencyException:
                    result = SyncStepResult.Unsuccessful;
                    break;

                case ErrorCode.CentralFailure:
                    result = SyncStepResult.Unsuccessful;
                    break;

                case ErrorCode.LicensingFailure:
                    result = SyncStepResult.SilhouetteCentralUnlicensed;
                    break;

                case ErrorCode.UserDoesNotHaveClinicAccess:
                    result = SyncStepResult.UserDoesNotHaveSyncPermission;
                    break;

                case ErrorCode.IncompatiblePatientsDetected:
                    result = SyncStepResult.Unsuccessful;
                    break;

                default:
                    result = SyncStepResult.Unsuccessful;
                    break;
            }

            // Every non-success code is logged with its enum name, keeping the detail that the
            // collapsed step result loses.
            if (result != SyncStepResult.Succeeded)
            {
                Log.ErrorFormat("ErrorCode received: {0}", (ErrorCode)bodyReply.ErrorCode);
            }
            return result;
        }
    }
}
