/*
 * Starts and stops background work for a clinical export, keyed by its Guid.
 */
using System;

namespace Silhouette.Api.ClinicalExport
{
    public interface IClinicalExportTaskScheduler
    {
        string Start(Guid clinicalExportId);
        bool Stop(Guid clinicalExportId, string hangfireId);
    }
}
