/*
 * Serves a staff user's clinical export requests: listing recent exports, validating and
 * scheduling new ones, cancelling, downloading the finished CSV, deleting, and listing exportable
 * assessment types. Scheduling first writes an export record through the repository, then starts a
 * background task keyed by that record's id. It stores the returned job id so CancelExport can
 * later pass it to the scheduler's Stop. Downloads require that the caller owns the export and
 * that its status is Completed; the file is then read from the configured export directory into
 * memory. Validation failures come back as OperationResult errors, and GetExportedData also turns
 * file errors into a ServerError.
 */
using log4net;
using NodaTime;
using NodaTime.Extensions;
using Silhouette.Api.Admin;
using Silhouette.Api.ClinicalExport.Dtos;
using Silhouette.Api.Config;
using Silhouette.Common;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Export;
using Silhouette.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using AssessmentTypeVersionIdExtensions = Silhouette.Api.AssessmentTypeVersionIdExtensions;
using WoundStateConstants = Silhouette.DataAccess.WoundStateConstants;

namespace Silhouette.Api.ClinicalExport
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    public class ClinicalExportService : IClinicalExportService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClinicalExportService));
        private readonly IClinicalExportRepository clinicalExportRepository;
        private readonly IClinicalExportTaskScheduler exportTaskScheduler;
        private readonly IApplicationSettings applicationSettings;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IClock clock;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IClinicalExportUnitFilter unitFilter;

        public ClinicalExportService(
            IClinicalExportRepository clinicalExportRepository,
            IClinicalExportTaskScheduler exportTaskScheduler,
            IApplicationSettings applicationSettings,
            IAssessmentRepository assessmentRepository,
            IPatientRepository patientRepository,
            IClinicalExportUnitFilter unitFilter,
            IUnitRepository unitRepository, 
            IClock clock,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.clinicalExportRepository =
                clinicalExportRepository ?? throw new ArgumentNullException(nameof(clinicalExportRepository));

            this.exportTaskScheduler =
                exportTaskScheduler ?? throw new ArgumentNullException(nameof(exportTaskScheduler));

            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader;
            this.unitFilter = unitFilter ?? throw new ArgumentNullException(nameof(unitFilter));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
        }

        /// <summary>
        /// An empty staff user id is rejected before any repository call; a null or empty
        /// repository result maps to an empty list.
        /// </summary>
        public IOperationResult<List<ClinicalExportDto>> GetExportsForUser(Guid staffUserId)
        {
            if (staffUserId == Guid.Empty)
            {
                return OperationResult<List<ClinicalExportDto>>.Error(
                    OperationStatus.InvalidRequest,
                    "A staff user Id is required.");
            }

            // filter the exports based on the max allowable age of a clinical export
            var oldestAllowableDate = clock.GetCurrentInstant().ToDateTimeUtc()
                .AddDays(-applicationSettings.MaximumAgeOfExportedDataInDays);

            // The cutoff is the clock's current instant in UTC minus
            // MaximumAgeOfExportedDataInDays, e.g. a setting of 30 gives a cutoff 30 days before
            // now.
            var exports = clinicalExportRepository.GetClinicalExportsForUser(staffUserId, oldestAllowableDate);
            return OperationResult<List<ClinicalExportDto>>.Ok(Map(exports));
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns. Only a missing assessment
        /// type definition reports RecordNotFound; every other failure reports InvalidRequest, and
        /// nothing is written until all checks pass.
        /// </summary>
        public IOperationResult<Guid> ScheduleExport(Guid staffUserId, ClinicalExportRequest request)
        {
            if (staffUserId == Guid.Empty)
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.InvalidRequest,
                    "A staff user Id is required.");
            }

            if (request == null)
            {
                return OperationResult<Guid>.Error(OperationStatus.InvalidRequest, "A clinical export request is required.");
            }

            if (request.AssessmentTypeId == Guid.Empty)
            {
                return OperationResult<Guid>.Error(OperationStatus.InvalidRequest, "An assessment type Id is required.");
            }

            // Wound exports and the wound state assessment type must go together in both
            // directions. A Wound export with another assessment type is rejected, and so is the
            // wound state type with any other export type.
            if ((request.Type == ClinicalExportType.Wound &&
                 request.AssessmentTypeId != WoundStateConstants.WoundStateAssessmentTypeId) ||
                (request.AssessmentTypeId == WoundStateConstants.WoundStateAssessmentTypeId &&
                 request.Type != ClinicalExportType.Wound))
            {
                return OperationResult<Guid>.Error(OperationStatus.InvalidRequest, "A wound export must use wound state assessment type id.");
            }

            // Only the calendar dates are compared, so a From later than To on the same day still
            // passes.
            if (request.To != null && request.From != null && request.From.Value.Date > request.To.Value.Date)
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.InvalidRequest,
                    $"The from date cannot be greater than the to date. To:{request.To} From:{request.From}");
            }

            // Either a patient is given or both ends of the date range are, so a From alone with
            // no patient fails here.
            if (!request.PatientId.HasValue && (!request.From.HasValue || !request.To.HasValue))
            {
                return OperationResult<Guid>.Error(OperationStatus.InvalidRequest, "A patient Id or From To date range filters are required.");
            }

            // Filter units to those not deleted and the staff user has access to
            var filteredUnits = unitFilter.FilterUnits(staffUserId, request.UnitIds);

            // AllUnits skips the count check; otherwise an empty filtered list fails the request.
            if (!filteredUnits.AllUnits && filteredUnits.UnitIds.Count == 0)
            {
                return OperationResult<Guid>.Error(OperationStatus.InvalidRequest, "User must have access to at least 1 unit to perform an export");
            }

            // validate the definition version exists for the release
            var assessmentTypeDefinitionIsValid =
                assessmentRepository.GetAssessmentTypeVersion(
                    new AssessmentTypeVersionId(request.AssessmentTypeId, request.DefinitionVersion));

            if (assessmentTypeDefinitionIsValid == null)
            {
                return OperationResult<Guid>.Error(OperationStatus.RecordNotFound, "Unable to find assessment type definition");
            }

            // NULL Unit ids means include all
            var unitIds = filteredUnits.AllUnits ? null : filteredUnits.UnitIds.ToList();

            // The record is created before the task starts so the task can be given its id. If the
            // scheduler returns an empty job id, no job id is stored, yet the export id is still
            // returned as success.
            var clinicalExport = clinicalExportRepository.CreateClinicalExport(
                staffUserId,
                request.Type,
                assessmentTypeDefinitionIsValid.Id,
                request.From,
                request.To,
                request.PatientId,
                unitIds);

            var jobId = exportTaskScheduler.Start(clinicalExport.Id);
            if (!string.IsNullOrEmpty(jobId))
            {
                clinicalExportRepository.UpdateClinicalExportHangfireJobId(clinicalExport.Id, jobId);
            }

            return OperationResult<Guid>.Ok(clinicalExport.Id);
        }

        public IOperationResult<bool> CancelExport(Guid staffUserId, Guid clinicalExportId)
        {
            if (staffUserId == Guid.Empty)
            {
                return OperationResult<bool>.Error(
                    OperationStatus.InvalidRequest,
                    "A staff user Id is required.");
            }

            if (clinicalExportId == Guid.Empty)
            {
                return OperationResult<bool>.Error(
                    OperationStatus.InvalidRequest,
                    "A clinical export Id is required.");
            }

            var clinicalExport = clinicalExportRepository.GetClinicalExport(clinicalExportId);
            if (clinicalExport == null)
            {
                return OperationResult<bool>.Error(OperationStatus.RecordNotFound, "Unknown clinical export Id.");
            }

            if (clinicalExport.StaffUserId != staffUserId)
            {
                return OperationResult<bool>.Error(
                    OperationStatus.InvalidRequest,
                    "Unable to cancel exporting of data for another user.");
            }

            // Stop is attempted only for statuses CanCancel allows, and the status becomes
            // Cancelled only if Stop reports success. Every other case returns Ok(false) rather
            // than an error, so callers must check the value.
            if (clinicalExport.Status.CanCancel() &&
                exportTaskScheduler.Stop(clinicalExportId, clinicalExport.Row.hangFireJobId))
            {
                clinicalExportRepository.UpdateClinicalExportStatus(clinicalExportId, ClinicalExportStatus.Cancelled);
                return OperationResult<bool>.Ok(true);
            }

            return OperationResult<bool>.Ok(false);
        }

        public async Task<IOperationResult<ClinicalExportFileResponse>> GetExportedData(Guid staffUserId, Guid clinicalExportId)
        {
            if (staffUserId == Guid.Empty)
            {
                return OperationResult<ClinicalExportFileResponse>.Error(
                    OperationStatus.InvalidRequest,
                    "A staff user Id is required.");
            }

            if (clinicalExportId == Guid.Empty)
            {
                return OperationResult<ClinicalExportFileResponse>.Error(
                    OperationStatus.InvalidRequest,
                    "A clinical export Id is required.");
            }

            var clinicalExport = clinicalExportRepository.GetClinicalExport(clinicalExportId);
            if (clinicalExport == null)
            {
                return OperationResult<ClinicalExportFileResponse>.Error(OperationStatus.RecordNotFound, "Unknown clinical export Id.");
            }

            // The owner and Completed checks run before any file access.
            if (clinicalExport.StaffUserId != staffUserId)
            {
                return OperationResult<ClinicalExportFileResponse>.Error(OperationStatus.InvalidRequest, "Unable to download another user's exported data.");
            }

            if (clinicalExport.Status != ClinicalExportStatus.Completed)
            {
                return OperationResult<ClinicalExportFileResponse>.Error(OperationStatus.InvalidRequest, "Unable to download the file because the clinical export task has not completed.");
            }

            try
            {
                var exportFileResponse = await GetExportedFile(clinicalExport);
                return OperationResult<ClinicalExportFileResponse>.Ok(exportFileResponse);
            }
            catch (Exception ex)
            {
                // Any exception from reading the file, including the ApplicationExceptions
                // GetExportedFile throws, is logged and returned as a generic ServerError.
                Log.Error(ex);
                return OperationResult<ClinicalExportFileResponse>.Error(OperationStatus.ServerError, "Unable to download the file because an error has occurred. Please try again or contact your system administrator.");
            }
        }

        /// <summary>
        /// Takes no staff user id and checks only that the export exists before the repository
        /// deletes it, given the configured export directory.
        /// </summary>
        public IOperationResult<bool> DeleteExportedData(Guid clinicalExportId)
        {
            var clinicalExport = clinicalExportRepository.GetClinicalExport(clinicalExportId);
            if (clinicalExport == null)
            {
                return OperationResult<bool>.Error(OperationStatus.RecordNotFound, $"Unknown clinical export Id '{clinicalExportId}'");
            }

            clinicalExportRepository.DeleteClinicalExport(clinicalExportId, applicationSettings.GetClinicalExportDirectory());
            return OperationResult<bool>.Ok(true);
        }

        public IOperationResult<IList<ClinicalExportTypeDto>> GetClinicalExportTypes()
        {
            // Builds the selectable types from the latest published assessment type versions
            // through GetClinicalExportTypes, then maps them to DTOs.
            var assessmentTypes = assessmentRepository.GetLatestPublishedAssessmentTypeVersions().GetClinicalExportTypes();
            var clinicalExportTypes = ClinicalExportTypeDto.Map(assessmentTypes);
            return OperationResult<IList<ClinicalExportTypeDto>>.Ok(clinicalExportTypes);
        }

        /// <summary>
        /// Throws ApplicationException when the record has no file name, the file is absent from
        /// the export directory, or the assessment type version is unknown; GetExportedData relies
        /// on catching these.
        /// </summary>
        private async Task<ClinicalExportFileResponse> GetExportedFile(Silhouette.DataAccess.Domain.ClinicalExport clinicalExport)
        {
            var fileName = clinicalExport.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ApplicationException($"ClinicalExportDto record {clinicalExport.Id} does not have a file name associated with it. Unable to export the file.");
            }

            var clinicalExportDir = applicationSettings.GetClinicalExportDirectory();
            var fullExportFilePath = Path.Combine(clinicalExportDir, fileName);
            if (!File.Exists(fullExportFilePath))
            {
                throw new ApplicationException($"Clinical export CSV file '{fullExportFilePath}' no longer exists. Unable to export the file.");
            }

            var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(clinicalExport.AssessmentTypeVersionId);
            if (assessmentTypeVersion == null)
            {
                throw new ApplicationException($"Unknown assessment type version Id {clinicalExport.AssessmentTypeVersionId}. Unable to export the file.");
            }

            var assessmentTypeName = assessmentTypeVersion != null ? assessmentTypeVersion.Row.name : clinicalExport.Type.ToString();

            // Patient exports are named after the assessment type and the creation time, giving
            // "{name}_{created}.csv". Range exports use the From and To values instead, and
            // GetValueOrDefault puts the type's default in place of either one if it is missing.
            // All timestamps use the fixed yyyy-MM-ddTHH:mm:ssZ pattern.
            var downloadFileName = clinicalExport.PatientId.HasValue
                                       ? $"{assessmentTypeName}_{clinicalExport.CreatedDateTimeUtc:yyyy-MM-ddTHH:mm:ssZ}.csv"
                                       : $"{assessmentTypeName}_{clinicalExport.From.GetValueOrDefault():yyyy-MM-ddTHH:mm:ssZ}_{clinicalExport.To.GetValueOrDefault():yyyy-MM-ddTHH:mm:ssZ}.csv";

            MemoryStream clinicalFileStreamReadStream;
            // The whole file is copied into a MemoryStream sized to its length and the FileStream
            // is disposed, so the response holds no open file handle.
            using (var file = new FileStream(fullExportFilePath, FileMode.Open, FileAccess.Read))
            {
                clinicalFileStreamReadStream = new MemoryStream((int)file.Length);
                await file.CopyToAsync(clinicalFileStreamReadStream);
            }

            // The copy leaves the position at the end, so it is reset to 0 for the consumer to
            // read from the start.
            clinicalFileStreamReadStream.Position = 0;
            var response = new ClinicalExportFileResponse
                               {
                                   FileName = downloadFileName,
                                   FileStream = clinicalFileStreamReadStream,
                               };
            return response;
        }
        
        /// <summary>
        /// Each export costs one data loader call, an optional patient lookup and one unit lookup,
        /// so the work grows with the number of exports.
        /// </summary>
        private List<ClinicalExportDto> Map(List<Silhouette.DataAccess.Domain.ClinicalExport> clinicalExports)
        {
            var rv = new List<ClinicalExportDto>();
            if (clinicalExports == null || !clinicalExports.Any())
            {
                return rv;
            }

            foreach (var export in clinicalExports)
            {
                var assessmentTypeDefinition = assessmentTypeDataLoader.Get(export.AssessmentTypeVersionId);
                AssessmentTypeVersion assessmentTypeVersion = assessmentTypeDefinition.AssessmentTypeVersion;
                Patient patient = null;
                if (export.PatientId.HasValue)
                {
                    // The patient is looked up only for patient-specific exports; PatientDomainId
                    // stays null otherwise.
                    patient = patientRepository.Get(export.PatientId.Value, false);
                }

                var units = unitRepository.GetByClinicalExport(export.Id);

                // From and To come from the stored row values converted to OffsetDateTime. The
                // assessment type id, version and name come from the loaded definition, not from
                // the export record's own fields.
                var dto = new ClinicalExportDto
                              {
                                  Id = export.Id,
                                  Type = (int)export.Type,
                                  Status = export.Status,
                                  Created = export.Row.createdDateTime,
                                  From = export.Row.fromDateTime?.ToOffsetDateTime(),
                                  To = export.Row.toDateTime?.ToOffsetDateTime(),
                                  PatientId = export.PatientId,
                                  PatientDomainId = patient?.DomainId,
                                  AssessmentTypeId = assessmentTypeVersion.AssessmentTypeId,
                                  DefinitionVersion = assessmentTypeVersion.DefinitionVersion,
                                  AssessmentTypeName = assessmentTypeVersion.Name,
                                  Units = units.Select(u => UnitMapper.Map(u, false)).ToList()
                              };

                rv.Add(dto);
            }

            return rv;
        }
    }
}
