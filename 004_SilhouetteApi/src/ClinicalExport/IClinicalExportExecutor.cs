/*
 * Runs one clinical export asynchronously, takes a cancellation token, and returns a string.
 */
using Silhouette.DataAccess.Domain;
using System.Threading;
using System.Threading.Tasks;

namespace Silhouette.Api.ClinicalExport;

public interface IClinicalExportExecutor
{
    Task<string> RunExport(Silhouette.DataAccess.Domain.ClinicalExport clinicalExport, CancellationToken cancellationToken);
}
