/*
 * Runs one data archive by its Guid as a cancellable async task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Silhouette.Api.DataArchive
{
    public interface IDataArchiveTask
    {
        Task Run(Guid dataArchiveId, CancellationToken cancellationToken);
    }
}
