/*
 * Runs a data archive by Guid asynchronously, taking a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Silhouette.Api.DataArchive.Runner
{
    public interface IDataArchiveTaskRunner
    {
        Task RunAsync(Guid dataArchiveId, CancellationToken cancellationToken);
    }
}
