using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;
using Silhouette.DataAccess.Measurements;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Works on the data behind an export; the generation procedure must run before GetRecords has
    /// anything to return.
    /// </summary>
    public interface IClinicalExportDataRepository
    {
        /// <summary>
        /// Gets all the records associated with a given clinical export.
        /// </summary>
        /// <param name="exportType">The target clinical export type (Assessment / Wound).</param>
        /// <returns>An enumerable set of clinical export records.</returns>
        IEnumerable<IDataRecord> GetRecords(ClinicalExportType exportType);

        /// <summary>
        /// Gets all the measurements associated with an Assessment's last image capture.
        /// </summary>
        /// <param name="assessmentId">The comprised assessment's ID.</param>
        /// <returns></returns>
        IReadOnlyList<ClinicalExportMeasurement> GetMeasurements(Guid assessmentId, bool ignoreIslandsInAreaCalculations, MeasurementUnit areaUnit);

        /// <summary>
        /// Used to drop empty note columns from the export.
        /// </summary>
        bool NoteColumnHasValue(string columnName, bool woundExport);

        Task RunGenerationProcedureAsync(Guid clinicalExportId, ClinicalExportType clinicalExportType, CancellationToken cancellationToken);

        /// <summary>
        /// Removes working data left over from generation.
        /// </summary>
        Task CleanupAsync(CancellationToken cancellationToken);

        bool ImageColumnHasValue(Guid attributeTypeKey);
    }
}
