/*
 * Lifecycle of a staff user's clinical exports. Scheduling an export from a request returns its
 * Guid, and that Guid is then used to cancel the export or fetch its file. Every outcome comes
 * wrapped in an IOperationResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Api.ClinicalExport.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.ClinicalExport
{
    public interface IClinicalExportService
    {
        IOperationResult<List<ClinicalExportDto>> GetExportsForUser(Guid staffUserId);
        IOperationResult<Guid> ScheduleExport(Guid staffUserId, ClinicalExportRequest request);
        IOperationResult<bool> CancelExport(Guid staffUserId, Guid clinicalExportId);
        Task<IOperationResult<ClinicalExportFileResponse>> GetExportedData(Guid staffUserId, Guid clinicalExportId);
        /// <summary>
        /// Unlike the other export calls, this one takes only the export id and no staff user id.
        /// </summary>
        IOperationResult<bool> DeleteExportedData(Guid clinicalExportId);
        IOperationResult<IList<ClinicalExportTypeDto>> GetClinicalExportTypes();
    }
}
