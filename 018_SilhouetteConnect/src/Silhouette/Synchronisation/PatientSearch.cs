using System;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Common.Threading;
using Silhouette.Connect.Authentication;
using Silhouette.Synchronisation.DataTypes;

namespace Silhouette.Synchronisation;

/// <summary>
/// Searches the sync server's patients through its ServiceView service, as the signed-in user. A failed search
/// (no access token, no answer, or an error code) gives null; a cancelled one throws OperationCanceledException.
/// </summary>
public class PatientSearch : IPatientSearch
{
    private readonly string serviceUrl;
    private readonly string proxyUrl;
    private readonly bool limitResults;
    private readonly int daysBack;
    private readonly IAuthenticationManager authenticationManager;

    public PatientSearch(string serviceUrl, string proxyUrl, bool limitResults, int daysBack, IAuthenticationManager authenticationManager)
    {
        this.serviceUrl = serviceUrl ?? throw new ArgumentNullException(nameof(serviceUrl));
        this.proxyUrl = proxyUrl;
        this.limitResults = limitResults;
        this.daysBack = daysBack;
        this.authenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
    }

    public async Task<SearchPrefixResponseMessage> Search(IAsyncProcessHost host, string searchText, Guid[] existingPatientIds, CancellationToken cancellationToken)
    {
        // Null text and ids are sent as empty; Limit goes as 1 or 0.
        var body = new Body
        {
            message = new Message
            {
                inner = new SearchMessagePrefix
                {
                    SearchString = searchText ?? string.Empty,
                    ExistingPatientIds = existingPatientIds ?? Array.Empty<Guid>(),
                    DaysBack = daysBack,
                    Limit = limitResults ? 1 : 0,
                },
            },
        };

        // The host is optional; without one, no progress is reported.
        host?.ProgressMonitor.TaskStarted("Searching patients");
        try
        {
            string accessToken = await authenticationManager.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            // Without a token the server is not called.
            if (accessToken == null)
            {
                return null;
            }

            string response;
            // The registration is disposed before the service, so Abort never runs on a disposed
            // service.
            using (var service = new ServiceView(serviceUrl, proxyUrl) { AccessToken = accessToken })
            using (cancellationToken.Register(service.Abort))
            {
                // Wraps the Begin/End pair as a task.
                response = await Task.Factory.FromAsync<string, string>(service.BeginProcess, service.EndProcess, body.Serialise(), null).ConfigureAwait(false);
            }

            BodyReply reply = BodyReply.Deserialise(response);
            // A missing reply or any nonzero error code gives null.
            if (reply == null || reply.ErrorCode != 0)
            {
                return null;
            }

            // A reply of another type gives null.
            return reply.messageReply?.innerReply as SearchPrefixResponseMessage;
        }
        catch (Exception)
        {
            // An aborted call looks like an unreachable server; the caller must see the cancellation instead.
            cancellationToken.ThrowIfCancellationRequested();
            // Any other failure, such as a bad reply, gives null.
            return null;
        }
        finally
        {
            // Runs on every path, including cancellation, to match TaskStarted.
            host?.ProgressMonitor.TaskStopped();
        }
    }
}
