using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Manages the generation and retrieval of clinical export data.
    /// </summary>
    public interface IClinicalExportRepository
    {
        ClinicalExport GetClinicalExport(Guid clinicalExportId);

        /// <summary>
        /// Gets all the clinical exports for a given user.
        /// </summary>
        /// <param name="staffUserId">The user's id.</param>
        /// <returns></returns>
        List<ClinicalExport> GetClinicalExportsForUser(
            Guid staffUserId,
            DateTime maximumAgeOfClinicalExportUtc);

        /// <summary>
        /// Finds clinical exports that meet a certain age criteria.
        /// </summary>
        /// <param name="createdDateTimeUtc">The clinical exports' creation date limit</param>
        /// <returns>A list of clinical exports.</returns>
        List<ClinicalExport> GetClinicalExportCreatedBefore(DateTime createdDateTimeUtc);

        /// <summary>
        /// Sets the Hangfire job id of a clinical export..
        /// </summary>
        /// <param name="clinicalExportId"></param>
        /// <param name="hangFireJobId"></param>
        void UpdateClinicalExportHangfireJobId(Guid clinicalExportId, string hangFireJobId);

        void UpdateClinicalExportFileName(Guid clinicalExportId, string fileName);

        void UpdateClinicalExportStatus(Guid clinicalExportId, ClinicalExportStatus status);

        /// <summary>
        /// Creates a new pending clinical export.
        /// </summary>
        /// <param name="staffUserId">The id of the user initiating the export.</param>
        /// <param name="exportType">The type of the export.</param>
        /// <param name="from">The start date for the data being extracted.</param>
        /// <param name="to">The end date for the data being extracted.</param>
        /// <param name="patientId">Optional patient to restrict extraction.</param>
        /// <param name="unitIds">
        /// Units for the data extraction, will default to all units the user has access to.
        /// </param>
        /// <returns>A clinical export in the pending state.</returns>
        ClinicalExport CreateClinicalExport(
            Guid staffUserId, 
            ClinicalExportType exportType,
            Guid assessmentTypeVersionId,
            OffsetDateTime? from,
            OffsetDateTime? to,
            Guid? patientId,
            List<Guid> unitIds,
            bool isDataArchive = false);

        /// <summary>
        /// Deletes a clinical export from the database and file system.
        /// </summary>
        /// <param name="clinicalExportId">The clinical export's id.</param>
        void DeleteClinicalExport(Guid clinicalExportId, string exportedDataDirectory);

        /// <summary>
        /// Deletes multiple clinical exports given a maximum age using the clinical export created at date.
        /// </summary>
        /// <param name="maximumAgeOfExportedData">The maximum age of files to delete.</param>
        int DeleteClinicalExports(int maximumAgeOfExportedData, string exportedDataDirectory);
    }
}
