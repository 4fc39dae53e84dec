/*
 * Runs the work for one clinical export, by Guid, as a cancellable async task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Silhouette.Api.ClinicalExport
{
    public interface IClinicalExportTask
    {
        Task Run(Guid clinicalExportId, CancellationToken cancellationToken);
    }
}
