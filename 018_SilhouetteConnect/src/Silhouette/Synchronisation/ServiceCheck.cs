using System;
using System.Net;
using System.Web.Services.Protocols;
using Silhouette.Common.Threading;

namespace Silhouette.Synchronisation;

/// <summary>
/// Checks that the sync service answers at an address, telling the kinds of failure apart.
/// </summary>
public class ServiceCheck : IServiceCheck
{
    private readonly string serviceUrl;
    private readonly string proxyUrl;
    private Exception lastException;

    public ServiceCheck(string serviceUrl, string proxyUrl)
    {
        this.serviceUrl = serviceUrl ?? throw new ArgumentNullException(nameof(serviceUrl));
        this.proxyUrl = proxyUrl;
    }

    public PingResult Ping(IAsyncProcessHost host)
    {
        // Cleared first, so GetLastException never reports a failure from an earlier call after
        // this call succeeds or returns canceled before connecting.
        lastException = null;
        // host may be null, and then the check cannot be canceled. A token that is already
        // canceled returns before any client is built.
        if (host?.ProgressMonitor.CancellationToken.IsCancellationRequested == true)
        {
            return PingResult.UserCanceled;
        }

        try
        {
            // Canceling the token aborts the request in flight. The registration is disposed
            // before the client, because the inner using block ends first.
            using (var service = new ServiceView(serviceUrl, proxyUrl))
            using (host?.ProgressMonitor.CancellationToken.Register(service.Abort))
            {
                string reply = service.Ping();
                // A null or empty reply means something answered, but not with the service's
                // response.
                return string.IsNullOrEmpty(reply) ? PingResult.ConnectionEstablishedNoValidResponse : PingResult.Succeeded;
            }
        }
        catch (Exception exception)
        {
            lastException = exception;
            // Cancellation is tested before classifying, so any failure after the user canceled is
            // reported as canceled, whatever exception the abort produced.
            if (host?.ProgressMonitor.CancellationToken.IsCancellationRequested == true)
            {
                return PingResult.UserCanceled;
            }

            return Classify(exception);
        }
    }

    public Exception GetLastException()
    {
        return lastException;
    }

    /// <summary>
    /// Maps an exception to the result shown to the user. Only WebException statuses are told apart
    /// in detail.
    /// </summary>
    private static PingResult Classify(Exception exception)
    {
        switch (exception)
        {
            case WebException webException:
                switch (webException.Status)
                {
                    case WebExceptionStatus.RequestCanceled:
                        return PingResult.UserCanceled;
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        return PingResult.ProxyServerUncontactable;
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.Timeout:
                        return PingResult.UnableToEstablishConnection;
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                        return PingResult.UnableToSetUpSecureConnection;
                    // ProtocolError means the server replied with an HTTP error status, so the
                    // address is reported as one to check.
                    case WebExceptionStatus.ProtocolError:
                        return PingResult.UnableToConnectCheckURL;
                    default:
                        return PingResult.Unsuccessful;
                }

            case InvalidOperationException _:
            case SoapException _:
                // The server answered, but not with a valid reply from the service.
                return PingResult.ConnectionEstablishedNoValidResponse;
            case UriFormatException _:
                return PingResult.UnableToConnectCheckURL;
            default:
                return PingResult.UnknownError;
        }
    }
}
