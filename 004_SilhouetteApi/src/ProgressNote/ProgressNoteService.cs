/*
 * Creates signed progress note revisions for patients, and returns stored notes as lists, search
 * pages, latest revisions and report files. Creating a note runs in a fixed order. It validates
 * the request, checks unit access for a brand-new note and resolves the signing user from the
 * password. It then builds the note and revision in memory and signs any unsigned listed
 * assessments in one transaction. Next it generates the report file, and only after that saves the
 * note, revision, link rows and system event in a second transaction. If that save throws, the
 * report file is deleted by its revision path.
 */
using AutoMapper;
using log4net;
using Silhouette.Api.Assessment;
using Silhouette.Api.Authorization;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.Api.Signing;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Reports.ProgressNote;
using Silhouette.Shared;
using Silhouette.Shared.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static Silhouette.DataAccess.Domain.ProgressNoteRevision;

namespace Silhouette.Api.ProgressNote
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    /// <summary>
    /// Implements IProgressNoteService over injected repositories, the report generator, file
    /// access, signing and authorization.
    /// </summary>
    public class ProgressNoteService : IProgressNoteService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProgressNoteService));

        private readonly IPatientRepository patientRepository;
        private readonly IProgressNoteRepository progressNoteRepository;
        private readonly IProgressNoteValidator progressNoteValidator;
        private readonly IAssessmentService assessmentService;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IProgressNoteReportGenerator progressNoteReportGenerator;
        private readonly NodaTime.IDateTimeZoneProvider timeZoneProvider;
        private readonly IPatientDemographicService patientDemographicService;
        private readonly IDirectoryManager directoryManager;
        private readonly IFileSystem fileSystem;
        private readonly IMapper mapper;
        private readonly IUserSignatureService userSignatureService;
        private readonly IAuthorizationService authorizationService;

        /// <summary>
        /// Every dependency is required: a null one throws ArgumentNullException naming that
        /// parameter, so a wrong setup fails when the service is built rather than on first use.
        /// </summary>
        public ProgressNoteService(IPatientRepository patientRepository, IProgressNoteRepository progressNoteRepository, 
            IProgressNoteValidator progressNoteValidator, IAssessmentService assessmentService, 
            IAssessmentRepository assessmentRepository, IProgressNoteReportGenerator progressNoteReportGenerator, NodaTime.IDateTimeZoneProvider timeZoneProvider, 
            IPatientDemographicService patientDemographicService, IDirectoryManager directoryManager, IFileSystem fileSystem, IMapper mapper, IUserSignatureService userSignatureService,
            IAuthorizationService authorizationService)
        {
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.progressNoteRepository = progressNoteRepository ?? throw new ArgumentNullException(nameof(progressNoteRepository));
            this.progressNoteValidator = progressNoteValidator ?? throw new ArgumentNullException(nameof(progressNoteValidator));
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.progressNoteReportGenerator = progressNoteReportGenerator ?? throw new ArgumentNullException(nameof(progressNoteReportGenerator));
            this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
            this.patientDemographicService = patientDemographicService ?? throw new ArgumentNullException(nameof(patientDemographicService));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.userSignatureService = userSignatureService ?? throw new ArgumentNullException(nameof(userSignatureService));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
        }

        /// <summary>
        /// Input, unit-access, signing and assessment-signing failures return ValidationFailed.
        /// Report-generation and final-save failures return InternalError. On success the saved
        /// revision is read back, so the returned DTO reflects what was stored.
        /// </summary>
        public async Task<IOperationResult<ProgressNoteDto>> Create(ProgressNoteCreateDto progressNoteDto)
        {
            if (progressNoteDto == null)
            {
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, "A progress notes DTO is required.");
            }

            // Null validation
            progressNoteDto.PatientNotes = progressNoteDto.PatientNotes ?? new List<Guid>();
            // Both lists are set to empty when missing, so the lookups below and the later
            // link-row loops work over empty lists instead of failing on null.
            progressNoteDto.Assessments = progressNoteDto.Assessments ?? new List<Guid>();

            var assessments = assessmentRepository.GetByIds(progressNoteDto.Assessments);
            // Each patient note id is resolved to an assessment type with one repository call per
            // id. The resulting list goes to the validator, the report generator and the link-row
            // save, so one list drives all three.
            var patientNoteTypes = progressNoteDto.PatientNotes?.Select(id => assessmentRepository.GetAssessmentType(id, false)).ToList();

            // Any returned error ends the request with every error in one ValidationFailed result,
            // before the password is checked or anything is written.
            var validation = progressNoteValidator.CanCreate(progressNoteDto, patientNoteTypes, assessments);
            if (validation.Any())
            {
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, validation.ToArray());
            }

            // if the progressNote is new (not a new revision) and the createdInUnitId isn't one you've got permission for, return this nasty validation error...
            if (progressNoteDto.ProgressNoteId.HasValue == false && !authorizationService.HasAccessToResource(ResourceType.ClinicalUnit, progressNoteDto.CreatedInUnitId))
            {
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, "Invalid unit provided");
            }

            // The password is passed in to resolve the signing user. Only Success lets the method
            // continue, and each failure kind maps to its own ValidationFailed message. An
            // unrecognised result value throws rather than being treated as success.
            var signingUser = await userSignatureService.GetSigningUser(progressNoteDto.Password);
            switch (signingUser.Result)
            {
                case SigningUserResult.ErrorValidatingUser:
                    Log.Warn("Unable to sign progress note as current user is not valid.");
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, "Error validating the signing user.");
                case SigningUserResult.ErrorExternalUserCannotSign:
                    Log.Warn("Unable to sign progress note as external user is not allowed to sign.");
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, "External user is not allowed to sign.");
                case SigningUserResult.ErrorValidatingPasswordInvalidApiToken:
                    Log.Warn("Unable to validate the user password. Invalid API Token.");
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, TokenServiceHttpClient.ApiAccessErrorMessage);
                case SigningUserResult.ErrorValidatingPassword:
                    Log.Warn("Unable to validate the user password.");
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, "Unable to validate the user password.");
                case SigningUserResult.InvalidPassword:
                    // Unlike the other cases, this error is keyed to the password field, so a
                    // caller can attach it to that input.
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, new OperationError("password", "Invalid password"));
                case SigningUserResult.Success:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Result", signingUser.Result, "Invalid signing user SigningUserResult");
            }
            
            // Builds the note and its next revision without saving them. For a new note both
            // objects are new; for an existing note only the revision is new. The error is set
            // only when the supplied progress note id does not load.
            var (progressNoteRevision, progressNote, error) = GetOrCreateProgressNote(progressNoteDto, signingUser.User);
            if (error != null)
            {
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, error);
            }

            // Perform within a db transaction
            using (DatabaseTransaction transaction = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                // make sure the last assessment/s was signed, otherwise sign
                var unSignedAssessmentIds = assessments
                    .Where(assessment => assessmentRepository.GetAssessmentSignature(assessment.Id) == null)
                    .Select(assessment => assessment.Id)
                    .ToList();

                // Signing rights are needed only when at least one listed assessment has no
                // signature. If all are already signed, a user without the right can still create
                // the note. Returning here leaves the using block before Commit is reached.
                if (unSignedAssessmentIds.Any() && !authorizationService.HasRights(AssessmentRights.Signing))
                {
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, "User does not have permission to sign an assessment.");
                }

                // This runs even when the id list is empty, and its success decides whether the
                // signatures are committed.
                var assessmentSignResult = assessmentService.SignAssessments(unSignedAssessmentIds, signingUser.User);
                if (!assessmentSignResult.Success)
                {
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.ValidationFailed, assessmentSignResult.Errors.ToArray());
                }
                // The signatures are committed here, in a transaction separate from the note save
                // below. A later report or save failure in this method therefore does not undo
                // them.
                transaction.Commit();
            }

            // generate the progress note, this only needs to happen once (can updating the corresponding SystemEvent).
            try
            {
                // The report is produced from the in-memory revision before any note row exists. A
                // false return and a thrown exception both end with InternalError; the exception
                // is logged and replaced by a generic message.
                if (!progressNoteReportGenerator.Generate(progressNoteRevision, patientNoteTypes, assessments))
                {
                    return OperationResult<ProgressNoteDto>.Error(OperationStatus.InternalError, "Failed to generate progress note.");
                }
            }
            catch (Exception e)
            {
                Log.Error("Error generating progress note", e);
                var operationError = new OperationError("ProgressNoteReportGenerationError", "An error occurred while creating the progress note");
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.InternalError, operationError);
            }
            
            // Save against the database
            try
            {
                // The new note (when needed), the revision, its link rows and the signed event are
                // all written in this one transaction and committed at its end. The surrounding
                // try also catches a failure in the commit itself.
                using (DatabaseTransaction transaction = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    // Only a note created in GetOrCreateProgressNote is new. An existing note is
                    // left as loaded and only gains a revision.
                    if (progressNote.IsNew)
                    {
                        progressNote.Save(true);
                    }

                    // The revision is saved before its link rows and event because they all
                    // reference its Id.
                    progressNoteRevision.Save(true);
                    CreateProgressNoteRevisionAssessmentTypes(progressNoteRevision.Id, patientNoteTypes);
                    CreateProgressNoteRevisionSeries(progressNoteRevision.Id, assessments);

                    // The event carries the revision id and is committed together with the
                    // revision it points to.
                    var systemEvent = SystemEvent.CreateNew(SilhouetteSystemEvent.ProgressNoteSigned, null, progressNoteRevision.Id);
                    
                    systemEvent.Save(true);

                    transaction.Commit();
                };
            }
            catch (Exception e)
            {
                // if db-save fails, the report and everything should be removed. (remember, we are not inside a transaction)
                DeleteProgressNote(progressNoteRevision);
                
                // The exception message is copied into the returned error text.
                var operationError = new OperationError("ProgressNoteCreationError", $"An error occurred while creating the progress note record: {e.Message}");
                
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.InternalError, operationError);
            }

            // Get the full entity to return as the response, including services/assessments and assessment types
            var patientNotes = progressNoteRepository.GetPatientNotes(progressNoteRevision.Id);
            var assessmentIds = progressNoteRepository.GetAssessments(progressNoteRevision.Id);
            // The revision is reloaded by id, so the returned DTO and the patient note and
            // assessment ids read just above all come from stored records, not the in-memory
            // objects.
            var result = ProgressNoteRevision.Load(progressNoteRevision.Id);
            
            var resultDto = ProgressNoteMapper.ToDto(result, patientNotes, assessmentIds);
            // Logged only on success, with the note id, revision number and signer id.
            Log.InfoFormat("Progress note ('{0}' rev {1}) created by user '{2}'", progressNoteRevision.ProgressNoteId, progressNoteRevision.Revision, signingUser.User.Id);
            return OperationResult<ProgressNoteDto>.Ok(resultDto);
        }

        /// <summary>
        /// Deletes only the report file located from the revision id. A missing file is skipped
        /// rather than raising an error.
        /// </summary>
        private void DeleteProgressNote(ProgressNoteRevision progressNoteRevision)
        {
            var pnPath = directoryManager.GetProgressNoteFilePath(progressNoteRevision.Id);
            if (fileSystem.File.Exists(pnPath))
            {
                fileSystem.File.Delete(pnPath);
            }
        }

        /// <summary>
        /// Revisions are numbered from 1 for each progress note. With no saved revision the result
        /// is 1; if the latest saved revision is 3, the result is 4. A brand-new note therefore
        /// always starts at revision 1.
        /// </summary>
        private int GetNextRevision(Guid progressNoteId)
        {
            var latestProgressNote = progressNoteRepository.GetLatestByProgressNote(progressNoteId);
            return latestProgressNote != null ? latestProgressNote.Revision + 1 : 1;
        }

        /// <summary>
        /// The timestamp joins the organisation date and time with 'T' and is sanitized. The
        /// patient part is limited to 90 characters. For revision 2 the result has the form
        /// ProgressNote_{patient part}_{timestamp}_Rev_2, with any remaining spaces turned into
        /// underscores.
        /// </summary>
        private string GenerateFilename(Guid patientId, NodaTime.ZonedDateTime generatedDate, int revision)
        {
            var patient = patientRepository.Get(patientId, false);
            string patientIdAndNamePart = GetPatientIdAndNamePartOfFilename(patient, 90);

            string rawTimestamp = StringUtils.SanitizeForFilename(DateUtils.ToOrganisationDateString(generatedDate) + "T" + DateUtils.ToOrganisationTimeString(generatedDate));

            string filename = $"ProgressNote_{patientIdAndNamePart}_{rawTimestamp}_Rev_{revision}";
            return filename.Replace(' ', '_');
        }

        private string GetPatientIdAndNamePartOfFilename(Patient patient, int maxChars)
        {
            var filenameParts = new StringBuilder();
            // The domain id, with spaces replaced, and a separating underscore are added only when
            // the id is present. Otherwise the part starts directly with the name.
            if(!string.IsNullOrEmpty(patient.Row.domainId))
            {
                filenameParts.Append(patient.Row.domainId.Replace(' ', '_'));
                filenameParts.Append("_");
            }

            PatientDemographicService.NameParts nameParts = patientDemographicService.GetNameParts(patient);
            filenameParts.Append(nameParts.FileName());
            
            // Sanitizing runs on the joined text and truncation comes last, so the length limit
            // applies to the final string.
            return filenameParts.ToString().SanitizeForFilename().Truncate(maxChars);
        }

        /// <summary>
        /// Returns one of two shapes: a revision and note with a null error, or all nulls with an
        /// error when the supplied id does not load.
        /// </summary>
        private (ProgressNoteRevision progressNoteRevision, DataAccess.Domain.ProgressNote progressNote, OperationError error)
            GetOrCreateProgressNote(ProgressNoteDto progressNoteDto, StaffUser signingUser)
        {
            bool isExistingProgressNote = progressNoteDto.ProgressNoteId.HasValue;
            if (isExistingProgressNote)
            {
                var progressNote = DataAccess.Domain.ProgressNote.Load(progressNoteDto.ProgressNoteId.Value);
                if (progressNote == null)
                {
                    var error = new OperationError("ProgressNoteDto", $"Unable to find progressNoteId: {progressNoteDto.ProgressNoteId}");
                    return (null, null, error);
                }

                var existingRevision = CreateProgressNoteRevision(progressNote, progressNoteDto, signingUser);

                return (existingRevision, progressNote, null);
            }

            // A new note takes its patient and unit from the DTO. Nothing is saved here.
            var newProgressNote = DataAccess.Domain.ProgressNote.CreateNew(progressNoteDto.PatientId, progressNoteDto.CreatedInUnitId);
            var newRevision = CreateProgressNoteRevision(newProgressNote, progressNoteDto, signingUser);
            return (newRevision, newProgressNote, null);
        }

        /// <summary>
        /// Fixes the revision number, the generated date and the filename before anything is saved.
        /// The date is converted from the DTO's value and time zone id, and the filename is built
        /// from both. The signer's id and full name are recorded on the revision.
        /// </summary>
        private ProgressNoteRevision CreateProgressNoteRevision(DataAccess.Domain.ProgressNote progressNote, ProgressNoteDto progressNoteDto, StaffUser signingUser)
        {
            var revision = GetNextRevision(progressNote.Id);
            var generatedDate = DateHelper.FromApi(timeZoneProvider, progressNoteDto.GeneratedDate, progressNoteDto.TimeZoneId);
            var filename = GenerateFilename(progressNoteDto.PatientId, generatedDate, revision);
            return ProgressNoteRevision.CreateNew(progressNote, revision, generatedDate, filename, signingUser.Id, signingUser.GetName(true));
        }

        /// <summary>
        /// Writes one link row per assessment type for the revision. An empty list writes nothing.
        /// </summary>
        private void CreateProgressNoteRevisionAssessmentTypes(Guid progressNoteRevisionId, IReadOnlyCollection<AssessmentType> progressNotes)
        {
            foreach (var assessmentType in progressNotes) {
                var progressNoteRevisionAssessmentType = ProgressNoteRevisionAssessmentType.CreateNew(progressNoteRevisionId, assessmentType.Id);
                progressNoteRevisionAssessmentType.Save(false);
            }
        }

        /// <summary>
        /// Writes one link row per assessment for the revision. An empty list writes nothing.
        /// </summary>
        private void CreateProgressNoteRevisionSeries(Guid progressNoteRevisionId, IReadOnlyList<Series> progressNoteAssessments)
        {
            foreach (var assessment in progressNoteAssessments)
            {
                var progressNoteRevisionSeries = ProgressNoteRevisionSeries.CreateNew(progressNoteRevisionId, assessment);
                progressNoteRevisionSeries.Save(false);
            }
        }

        /// <summary>
        /// A patient that does not load gives NotFound, while an existing patient with no matching
        /// notes gives an empty array. Patient note and assessment ids are passed as null, so these
        /// DTOs carry neither, unlike those from GetLatest and Create.
        /// </summary>
        public IOperationResult<ProgressNoteDto[]> GetByPatient(Guid patientId, ProgressNoteFilter filter)
        {
            var patient = patientRepository.Get(patientId, false);
            if(patient == null)
            {
                return OperationResult<ProgressNoteDto[]>.Error(OperationStatus.NotFound);
            }

            var progressNotes = progressNoteRepository.GetByPatient(patientId, filter);

            var result = progressNotes
                .Select(pn => ProgressNoteMapper.ToDto(pn, null, null))
                .ToArray();

            return OperationResult<ProgressNoteDto[]>.Ok(result);
        }

        /// <summary>
        /// NotFound is returned only when the repository returns null; an empty collection gives an
        /// empty array.
        /// </summary>
        public IOperationResult<ProgressNoteDto[]> GetByProgressNote(Guid progressNoteId, bool excludeCurrent = false)
        {
            var progressNotes = progressNoteRepository.GetByProgressNote(progressNoteId, excludeCurrent);

            if(progressNotes == null)
            {
                return OperationResult<ProgressNoteDto[]>.Error(OperationStatus.NotFound);
            }

            var dtos = progressNotes
                .Select(pn => ProgressNoteMapper.ToDto(pn, null, null))
                .ToArray();

            return OperationResult<ProgressNoteDto[]>.Ok(dtos);
        }

        /// <summary>
        /// One page of the progress notes the user can see that match the search text.
        /// </summary>
        public IOperationResult<PaginatedDatasetResponse<ProgressNoteSearchResultDto>> SearchProgressNote(string searchText, SortDirection sortDirection, ProgressNoteSortFieldType sortField, int pageNumber, int pageSize, SilhouetteUserInfo user)
        {
            // A missing user throws, unlike the other failures in this class, which return error
            // results.
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var sortExpression = new ProgressNoteSortExpression
            {
                FieldType = sortField,
                SortDirection = sortDirection
            };

            // Turns page number and size into an offset and a fetch count. The response echoes the
            // helper's page number and fetch size, not the raw arguments.
            var fetchOffset = PaginationHelper.GetFetchOffSet(pageNumber, pageSize);

            var rows = progressNoteRepository.SearchProgressNote(searchText, fetchOffset.Offset, fetchOffset.Fetch, sortExpression, user);

            var dtos = rows.Dataset
                .Select(row => new ProgressNoteSearchResultDto
                {
                    PatientId = row.PatientId,
                    DomainId = row.DomainId,
                    FirstName = row.FirstName,
                    LastName = row.LastName,
                    ProgressNoteId = row.ProgressNoteId,
                    FileName = row.FileName,
                    Revision = row.Revision,
                    SignedByName = row.SignedByName,
                    GeneratedDate = row.GeneratedDate,
                    TimeZoneId = row.TimeZoneId
                })
                .ToList();

            // TotalCount comes from the same search call, so callers can work out the page count
            // while receiving only one page of rows.
            var response = new PaginatedDatasetResponse<ProgressNoteSearchResultDto>(
                dtos,
                fetchOffset.PageNumber,
                fetchOffset.Fetch,
                rows.TotalCount);

            return OperationResult<PaginatedDatasetResponse<ProgressNoteSearchResultDto>>.Ok(response);
        }

        public IOperationResult<ProgressNoteDto> GetLatest(Guid progressNoteId)
        {
            // Uses the same latest-revision lookup that GetNextRevision uses to number new
            // revisions.
            var result = progressNoteRepository.GetLatestByProgressNote(progressNoteId);
            if(result == null)
            {
                return OperationResult<ProgressNoteDto>.Error(OperationStatus.NotFound, new OperationError("progressNoteId", $"No progress not found."));
            }

            var patientNoteIds = progressNoteRepository.GetPatientNotes(result.Id);
            var assessmentIds = progressNoteRepository.GetAssessments(result.Id);
            var dto = ProgressNoteMapper.ToDto(result, patientNoteIds, assessmentIds);

            return OperationResult<ProgressNoteDto>.Ok(dto);
        }

        /// <summary>
        /// The record lookup and the file check give separate NotFound messages, so a stored
        /// revision whose file is gone can be told apart from a missing revision. On success the
        /// caller receives an open read-only stream and must dispose it. The download name is the
        /// stored filename plus .pdf.
        /// </summary>
        public (IOperationResult<Stream> results, string downloadFileName) GetProgressNoteReport(Guid id, int revision)
        {
            var progressNote = progressNoteRepository.Get(id, revision);
            if (progressNote == null)
            {
                return (OperationResult<Stream>.Error(OperationStatus.NotFound, $"No progress note record found corresponding to progress note id: '{id}', revision: '{revision}'"), string.Empty);
            }

            var path = directoryManager.GetProgressNoteFilePath(progressNote.Id);
            if (fileSystem.File.Exists(path))
            {
                var stream = fileSystem.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                return (OperationResult<Stream>.Ok(stream), progressNote.FileName + ".pdf");
            }

            return (OperationResult<Stream>.Error(OperationStatus.NotFound, $"No progress note found corresponding to progress note id: '{id}', revision: '{revision}'"), string.Empty);
        }
    }
}
