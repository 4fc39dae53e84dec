/*
 * Declares an asynchronous patient search that takes search text, the ids of patients already
 * known, a process host and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Synchronisation.DataTypes;
using Silhouette.Common.Threading;

namespace Silhouette.Synchronisation;

public interface IPatientSearch
{
    Task<SearchPrefixResponseMessage> Search(IAsyncProcessHost host, string searchText, Guid[] existingPatientIds, CancellationToken cancellationToken);
}
