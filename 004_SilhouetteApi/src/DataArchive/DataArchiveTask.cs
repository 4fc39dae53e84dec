/*
 * Exports one data archive to a folder tree on disk: a folder per unit, patient, wound and
 * assessment, holding PDF reports, images, attachment documents and progress note copies, followed
 * by a clinical export of assessment types. Run loads the archive record, checks that its status
 * allows a run, marks it Running, and records Success, Failed or Cancelled depending on how
 * RunDataArchive ends. Failures are caught at each level (unit, patient, wound, assessment,
 * report) and written to the archive's error log through the task logger, so one bad record does
 * not stop the rest, while cancellation is rethrown up to Run. The two duplicate dictionaries are
 * naming counters that live as long as the instance and are never cleared.
 */
namespace Silhouette.Api.DataArchive
{
    using Wound = Silhouette.DataAccess.Domain.Wound;

    using Patient = Silhouette.DataAccess.Domain.Patient;

    using DataArchive = Silhouette.DataAccess.Domain.DataArchive;

    using System;
    using System.Collections.Generic;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DataAccess.Domain;
    using DataAccess.Repositories;
    using log4net;
    using Reports;
    using Shared;

    public class DataArchiveTask : IDataArchiveTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataArchiveTask));

        private readonly IDataArchiveRepository dataArchiveRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IReportCreator reportCreator;
        private readonly IFileSystem fileSystem;
        private readonly IDataArchiveImageExporter imageExporter;
        private readonly IDataArchiveTaskLogger taskLogger;
        private readonly IDataArchiveClinicalExporter dataArchiveClinicalExporter;
        private readonly IDataArchiveDocumentExport dataArchiveDocumentExport;
        private readonly IProgressNoteRepository progressNoteRepository;
        private readonly IDirectoryManager directoryManager;
        /// <summary>
        /// Counts duplicate folder names per sanitized, trimmed patient identifier; the key is the
        /// folder name, not the patient id or the unit, so counts carry across units.
        /// </summary>
        private readonly Dictionary<string, int> duplicatePatientIdentifier = new Dictionary<string, int>();
        /// <summary>
        /// Per patient id, a list of (wound label, last duplicate index) pairs used by
        /// GetWoundDirectory; entries are removed and re-added rather than edited because Tuple is
        /// immutable.
        /// </summary>
        private readonly Dictionary<Guid, List<Tuple<string, int>>> duplicatePatientWounds = new Dictionary<Guid, List<Tuple<string, int>>>();

        public DataArchiveTask(
            IDataArchiveRepository dataArchiveRepository,
            IUnitRepository unitRepository,
            IAssessmentRepository assessmentRepository,
            IPatientRepository patientRepository,
            IWoundRepository woundRepository,
            IReportCreator reportCreator,
            IFileSystem fileSystem,
            IDataArchiveImageExporter imageExporter,
            IDataArchiveTaskLogger taskLogger,
            IDataArchiveClinicalExporter dataArchiveClinicalExporter,
            IDataArchiveDocumentExport dataArchiveDocumentExport,
            IProgressNoteRepository progressNoteRepository,
            IDirectoryManager directoryManager)
        {
            this.dataArchiveRepository = dataArchiveRepository ?? throw new ArgumentNullException(nameof(dataArchiveRepository));
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.reportCreator = reportCreator ?? throw new ArgumentNullException(nameof(reportCreator));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.imageExporter = imageExporter ?? throw new ArgumentNullException(nameof(imageExporter));
            this.taskLogger = taskLogger ?? throw new ArgumentNullException(nameof(taskLogger));
            this.dataArchiveClinicalExporter = dataArchiveClinicalExporter ?? throw new ArgumentNullException(nameof(dataArchiveClinicalExporter));
            this.dataArchiveDocumentExport = dataArchiveDocumentExport ?? throw new ArgumentNullException(nameof(dataArchiveDocumentExport));
            this.progressNoteRepository = progressNoteRepository ?? throw new ArgumentNullException(nameof(progressNoteRepository));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
        }

        /// <summary>
        /// Returns quietly when the archive is missing or its status cannot run; on failure or
        /// cancellation it records the status and rethrows, so the caller still sees the exception.
        /// </summary>
        public async Task Run(Guid dataArchiveId, CancellationToken cancellationToken)
        {
            var dataArchive = dataArchiveRepository.Get(dataArchiveId);
            if (dataArchive is null)
            {
                Log.Warn($"Unable to load data archive '{dataArchiveId}'");
                return;
            }

            if (!dataArchive.Status.CanRun())
            {
                Log.Warn($"Unable to run the data archive '{dataArchiveId}' as it was not in a valid state to run. State: {dataArchive.Status}");

                if (dataArchive.Status == DataArchiveStatus.Running)
                {
                    // This occurs when the system is shutdown while a data archive is running,
                    // so the interrupted data archive is marked as failed.
                    dataArchiveRepository.UpdateDataArchiveStatus(dataArchiveId, DataArchiveStatus.Failed);
                }

                return;
            }

            Log.Info($"Starting data archive '{dataArchiveId}'");
            // Setting Running before any work is what lets the branch above detect a run that was
            // interrupted and mark it Failed on the next attempt.
            dataArchiveRepository.UpdateDataArchiveStatus(dataArchiveId, DataArchiveStatus.Running);

            try
            {
                await RunDataArchive(dataArchive, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"Data archive '{dataArchiveId}' was cancelled.");
                // If the failure came before taskLogger.Create ran, the logger's writers are still
                // null and these LogError calls write nothing.
                taskLogger.LogError($"Data archive '{dataArchiveId}' was cancelled.");
                dataArchiveRepository.UpdateDataArchiveStatus(dataArchiveId, DataArchiveStatus.Cancelled);

                throw;
            }
            catch (Exception e)
            {
                Log.Error($"Fatal error running data archive '{dataArchiveId}'", e);
                taskLogger.LogError($"Fatal error running data archive '{dataArchiveId}'. Please refer to the SilhouetteCentral log file for more information.");
                dataArchiveRepository.UpdateDataArchiveStatus(dataArchiveId, DataArchiveStatus.Failed);

                throw;
            }
            finally
            {
                // Closes both log files on success, failure and cancellation alike.
                taskLogger?.Dispose();
            }

            // Reached only when no exception escaped; per-record errors caught lower down still
            // end in Success and show up only in the error log.
            dataArchiveRepository.UpdateDataArchiveStatus(dataArchiveId, DataArchiveStatus.Success);
            Log.Info($"Completed data archive '{dataArchiveId}'");
        }

        /// <summary>
        /// Refuses an existing output folder so a new archive never writes into an earlier one; the
        /// folder must exist before taskLogger.Create, which puts both log files inside it.
        /// </summary>
        private async Task RunDataArchive(DataArchive dataArchive, CancellationToken cancellationToken)
        {
            if (fileSystem.Directory.Exists(dataArchive.OutputFilePath))
            {
                throw new InvalidOperationException($"Directory '{dataArchive.OutputFilePath}' already exists.");
            }

            fileSystem.Directory.CreateDirectory(dataArchive.OutputFilePath);
            taskLogger.Create(dataArchive.OutputFilePath, dataArchive.Name);
            taskLogger.LogProgress("Starting data archive.");

            var exportAllUnits = false;
            var units = unitRepository.GetByDataArchive(dataArchive.Id);

            // An archive with no linked units exports every unit, and exportAllUnits later leaves
            // unitIds null for the clinical export.
            if (!units.Any())
            {
                exportAllUnits = true;
                units = unitRepository.GetAll();
            }

            foreach (var unit in units)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Units whose names sanitize to the same string share one folder, because
                    // CreateDirectory does nothing when the folder already exists; their patients
                    // then go through the duplicate naming in GetPatientDirectory.
                    var unitRootDirectory = fileSystem.Path.Combine(dataArchive.OutputFilePath, DataArchiveTaskUtil.ReplaceInvalidCharacters(unit.Name));
                    fileSystem.Directory.CreateDirectory(unitRootDirectory);

                    ExportUnit(unit, unitRootDirectory, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to export unit '{unit.Name}' Id: '{unit.Id}'", e);
                    taskLogger.LogError($"Failed to export unit '{unit.Name}' Id: '{unit.Id}'. Please refer to the SilhouetteCentral log file for more information.");
                }
            }

            // Stays null when all units were exported; otherwise holds the ids of the linked
            // units.
            List<Guid> unitIds = null;

            if (!exportAllUnits)
            {
                unitIds = units.Select(unit => unit.Id).ToList();
            }

            var clinicalTypes = assessmentRepository.GetLatestPublishedAssessmentTypeVersions().GetClinicalExportTypes();
            taskLogger.LogProgress("Starting to export assessments.");
            // Runs after every unit folder is written; its errors come back as strings and are
            // copied into the error log.
            var exportAssessmentTypeErrors = await dataArchiveClinicalExporter.ExportAssessmentTypes(dataArchive, unitIds, clinicalTypes, cancellationToken);

            foreach (var error in exportAssessmentTypeErrors)
            {
                taskLogger.LogError(error);
            }

            taskLogger.LogProgress("Completed exporting assessments.");
            // A cancel requested during the clinical export still ends the run as Cancelled rather
            // than Success.
            cancellationToken.ThrowIfCancellationRequested();
            taskLogger.LogProgress("Completed data archive.");
        }

        private void ExportUnit(Unit unit, string unitRootDirectory, CancellationToken cancellationToken)
        {
            var patients = patientRepository.GetByUnit(unit.Id, false);

            var patientCount = patients.Count;
            taskLogger.LogProgress($"Starting to export patients in unit '{unit.Name}'. Total patients: {patientCount}");

            var patientsExported = 0;
            foreach (var patient in patients)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // The patient folder name comes from DomainId, so patients without one are
                    // skipped; they are logged but not counted in patientsExported.
                    if (string.IsNullOrWhiteSpace(patient.DomainId))
                    {
                        taskLogger.LogError($"Patient '{patient.Id}' in unit '{unit.Name}' was not exported because they do not have a patient identifier.");
                        continue;
                    }

                    // The folder name must be chosen before CreateDirectory, because
                    // GetPatientDirectory decides on duplicates by checking whether the folder
                    // already exists.
                    var patientDirectory = GetPatientDirectory(unitRootDirectory, patient);
                    fileSystem.Directory.CreateDirectory(patientDirectory);

                    var assessments = assessmentRepository.GetAssessmentsForPatient(patient.Id);

                    // Series are split by the type of their assessment type version: Assessment
                    // series go under the patient folder, Wound series under wound folders, and
                    // series of any other type are not exported here. The type version is looked
                    // up once for each series in each filter.
                    var patientAssessments = assessments.Where(series => assessmentRepository
                        .GetAssessmentTypeVersion(series.AssessmentTypeVersionId).AssessmentTypeType == DataAccess.Domain.AssessmentType.Type.Assessment).ToArray();

                    var woundAssessments = assessments.Where(series => assessmentRepository
                        .GetAssessmentTypeVersion(series.AssessmentTypeVersionId).AssessmentTypeType == DataAccess.Domain.AssessmentType.Type.Wound).ToArray();

                    //patient images
                    var patientImageErrors = imageExporter.ExportImages(patient, patientDirectory);
                    LogErrorsIfAny(patientImageErrors);

                    //patient note documents
                    var patientNoteAttachmentErrors = dataArchiveDocumentExport.ExportPatientNoteDocuments(patient, patientDirectory);
                    LogErrorsIfAny(patientNoteAttachmentErrors);

                    //progress notes
                    var progressNoteErrors = ExportPatientProgressNotes(patientDirectory, patient);
                    LogErrorsIfAny(progressNoteErrors);

                    ExportPatientAssessments(cancellationToken, patientAssessments, patientDirectory, patient);
                    ExportPatientWounds(cancellationToken, woundAssessments, patient, patientDirectory);

                    patientsExported++;

                    // Writes a progress line every 100 exported patients, e.g. 250 patients give
                    // lines at 100 and 200, then the completion line; skipped or failed patients
                    // are not counted.
                    if (patientsExported % 100 == 0)
                    {
                        taskLogger.LogProgress($"Exported {patientsExported} of {patientCount} patients in unit '{unit.Name}'.");
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // The patient is abandoned and the loop moves on to the next one; files
                    // already written for this patient stay on disk.
                    Log.Error($"Failed to export patient '{patient.Id}' in unit '{unit.Name}'", e);
                    taskLogger.LogError($"Failed to export patient '{patient.DomainId}' Id: '{patient.Id}' in Unit '{unit.Name}'. " +
                        "Please refer to the SilhouetteCentral log file for more information.");
                }
            }

            taskLogger.LogProgress($"Completed exporting patients in unit '{unit.Name}'.");
        }

        /// <summary>
        /// Assessments are matched to a wound by WoundFk; a wound with no assessments still gets an
        /// empty folder.
        /// </summary>
        private void ExportPatientWounds(CancellationToken cancellationToken, Series[] woundAssessments, Patient patient, string patientDirectory)
        {
            var wounds = woundRepository.GetByPatient(patient.Id);

            foreach (var wound in wounds)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var woundDirectory = GetWoundDirectory(patient.Id, patientDirectory, wound);
                    fileSystem.Directory.CreateDirectory(woundDirectory);

                    //wound assessments
                    var filteredWoundAssessment = woundAssessments.Where(series => series.WoundFk == wound.Id);
                    foreach (var woundAssessment in filteredWoundAssessment)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var assessmentType = assessmentRepository.GetAssessmentTypeVersion(woundAssessment.AssessmentTypeVersionId);
                        var assessmentTypeName = DataArchiveTaskUtil.ReplaceInvalidCharacters(assessmentType.Name).Trim();
                        ExportAssessment(woundDirectory, patient, woundAssessment, assessmentTypeName);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // ExportAssessment catches its own errors, so this handler mostly sees
                    // failures from creating the folder or looking up the assessment type.
                    Log.Error($"Failed to export wound '{wound.Id}' for patient '{patient.Id}'", e);
                    taskLogger.LogError($"Failed to export wound '{wound.Label}' Id: '{wound.Id}' for patient '{patient.DomainId}' Id: '{patient.Id}'. " +
                        "Please refer to the SilhouetteCentral log file for more information.");
                }
            }
        }

        /// <summary>
        /// Copies only the current revision of each progress note; the ProgressNotes folder is
        /// created only when there is at least one. Errors are collected and returned for the
        /// caller to log.
        /// </summary>
        private List<string> ExportPatientProgressNotes(string patientDirectory, Patient patient)
        {
            var progressNoteErrors = new List<string>();

            var latestRevisions = progressNoteRepository.GetByPatient(patient.Id, ProgressNoteFilter.CurrentOnly);
            if (latestRevisions.Any())
            {
                var progressNotesDirectory = fileSystem.Path.Combine(patientDirectory, "ProgressNotes");
                if (!fileSystem.Directory.Exists(progressNotesDirectory))
                {
                    fileSystem.Directory.CreateDirectory(progressNotesDirectory);
                }

                foreach (var progressNoteRevision in latestRevisions)
                {
                    ExportPatientProgressNote(progressNotesDirectory, progressNoteRevision.Id, progressNoteRevision.FileName, progressNoteErrors);
                }
            }

            return progressNoteErrors;
        }

        /// <summary>
        /// The source path comes from directoryManager by revision id, and the copy is named after
        /// the revision's file name with .pdf added. File.Copy without overwrite throws if two
        /// notes share a file name, and that error lands in the list through the catch.
        /// </summary>
        private void ExportPatientProgressNote(string outputArchiveDirectory, Guid progressNoteRevisionId, string fileName, List<string> errors)
        {
            var progressNoteRevisionFilePath = directoryManager.GetProgressNoteFilePath(progressNoteRevisionId);

            try
            {
                var destinationName = fileSystem.Path.Combine(outputArchiveDirectory, $"{fileName}.pdf");

                // A missing source file is recorded as an error instead of stopping the patient's
                // export.
                if (!fileSystem.File.Exists(progressNoteRevisionFilePath))
                {
                    errors.Add($"Progress note file '{progressNoteRevisionFilePath}' does not exist.");
                    return;
                }

                fileSystem.File.Copy(progressNoteRevisionFilePath, destinationName);
            }
            catch (Exception e)
            {
                errors.Add($"Error copying file '{progressNoteRevisionFilePath}': {e.Message}");
            }
        }

        /// <summary>
        /// Has no catch of its own: cancellation and type-lookup failures go up to the
        /// patient-level handler in ExportUnit.
        /// </summary>
        private void ExportPatientAssessments(
            CancellationToken cancellationToken,
            Series[] patientAssessments,
            string patientDirectory,
            Patient patient)
        {
            foreach (var assessment in patientAssessments)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var assessmentType = assessmentRepository.GetAssessmentTypeVersion(assessment.AssessmentTypeVersionId);
                var assessmentTypeName = DataArchiveTaskUtil.ReplaceInvalidCharacters(assessmentType.Name).Trim();
                ExportAssessment(patientDirectory, patient, assessment, assessmentTypeName);
            }
        }       

        /// <summary>
        /// The folder name is the type name plus a timestamp whose colons are removed, e.g. a time
        /// of 14:05:09 at offset +10:00 becomes T140509+1000. Two series of the same type stamped
        /// in the same second share a folder, and the second report overwrites the first.
        /// </summary>
        private void ExportAssessment(string outputDirectory, Patient patient, Series assessment, string assessmentTypeName)
        {
            try
            {
                var assessmentDate = assessment.Date.ToDateTimeOffset()
                    .ToString(DataArchiveTaskConstants.FileNameTimeStampFormat).Replace(":", string.Empty);
                var directoryName = $"{assessmentTypeName}_{assessmentDate}";
                var assessmentDirectory = fileSystem.Path.Combine(outputDirectory, directoryName);
                fileSystem.Directory.CreateDirectory(assessmentDirectory);

                // The report step catches its own errors, so images and documents are still
                // exported when the PDF fails.
                GenerateAndExportAssessmentReport(assessment, patient, assessmentDirectory, assessmentTypeName);

                // Export Images
                var imageErrors = imageExporter.ExportImages(patient, assessmentDirectory, assessment.Id);
                LogErrorsIfAny(imageErrors);

                //assessment documents
                var patientNoteAttachmentErrors = dataArchiveDocumentExport.ExportPatientAssessmentDocuments(patient, assessmentDirectory, assessment.Id);
                LogErrorsIfAny(patientNoteAttachmentErrors);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to export assessment '{assessment.Id}' for patient '{patient.Id}'.", e);
                taskLogger.LogError($"Failed to export assessment {outputDirectory} Id: '{assessment.Id}' for patient '{patient.DomainId}' Id: '{patient.Id}'.");
            }
        }

        private void GenerateAndExportAssessmentReport(Series assessment, Patient patient, string outputDirectory, string reportName)
        {
            try
            {
                var pdfReportDto = reportCreator.Create(assessment);
                // The report is named after the assessment type; WriteAllBytes overwrites any file
                // with that name.
                fileSystem.File.WriteAllBytes(fileSystem.Path.Combine(outputDirectory, $"{reportName}.pdf"), pdfReportDto.Content);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to generate the PDF report for assessment '{assessment.Id}' Patient: '{patient.Id}'.", e);
                taskLogger.LogError($"Failed to generate the PDF report for assessment {outputDirectory} Id: '{assessment.Id}' for patient '{patient.DomainId}' Id: '{patient.Id}'.");
            }
        }

        private void LogErrorsIfAny(IReadOnlyCollection<string> errors)
        {
            // Accepts null as well as an empty collection.
            if (errors == null || !errors.Any())
            {
                return;
            }

            foreach (var error in errors)
            {                            
                taskLogger.LogError(error);
            }
        }

        /// <summary>
        /// The first patient with a given id gets the plain name. Each later patient whose folder
        /// already exists gets the next shared index, e.g. "A1", then "A1 (duplicate 1)", then "A1
        /// (duplicate 2)". Because the index is keyed only by name, a second "A1" in another unit
        /// continues at "A1 (duplicate 3)".
        /// </summary>
        private string GetPatientDirectory(string unitRootDirectory, Patient patient)
        {
            var directoryName = DataArchiveTaskUtil.ReplaceInvalidCharacters(patient.DomainId).Trim();
            var patientDirectory = fileSystem.Path.Combine(unitRootDirectory, directoryName);

            if (!fileSystem.Directory.Exists(patientDirectory))
            {
                return patientDirectory;
            }

            var duplicatePatientIndex = 1;
            if (duplicatePatientIdentifier.ContainsKey(directoryName))
            {
                duplicatePatientIndex = duplicatePatientIdentifier[directoryName];
                duplicatePatientIndex++;
                duplicatePatientIdentifier[directoryName] = duplicatePatientIndex;
            }
            else
            {
                duplicatePatientIdentifier.Add(directoryName, duplicatePatientIndex);
            }

            directoryName = $"{directoryName} (duplicate {duplicatePatientIndex})";
            patientDirectory = fileSystem.Path.Combine(unitRootDirectory, directoryName);

            return patientDirectory;
        }

        /// <summary>
        /// The folder is named from LabelWithPrefix but the counter is keyed by patient id and
        /// Label. For example, three wounds with the same label give the plain name, then
        /// "(duplicate 1)", then "(duplicate 2)".
        /// </summary>
        private string GetWoundDirectory(Guid patientId, string patientDirectory, Wound wound)
        {
            var directoryName = wound.LabelWithPrefix;

            var woundDirectory = fileSystem.Path.Combine(patientDirectory, directoryName);

            if (!fileSystem.Directory.Exists(woundDirectory))
            {
                return woundDirectory;
            }

            var woundLabel = wound.Label;
            var duplicateWoundIndex = 1;

            if (duplicatePatientWounds.ContainsKey(patientId))
            {
                var duplicateWound = duplicatePatientWounds[patientId].FirstOrDefault(dup => dup.Item1 == woundLabel);
                if (duplicateWound == null)
                {
                    duplicatePatientWounds[patientId].Add(Tuple.Create(woundLabel, duplicateWoundIndex));
                }
                else
                {
                    duplicateWoundIndex = duplicateWound.Item2;
                    duplicateWoundIndex++;
                    // Keeps one entry per label by replacing the old tuple with the incremented
                    // index.
                    duplicatePatientWounds[patientId].Remove(duplicateWound);
                    duplicatePatientWounds[patientId].Add(Tuple.Create(woundLabel, duplicateWoundIndex));
                }
            }
            else
            {
                duplicatePatientWounds.Add(patientId, new List<Tuple<string, int>>() { Tuple.Create(woundLabel, duplicateWoundIndex) });
            }

            directoryName = $"{directoryName} (duplicate {duplicateWoundIndex})";
            woundDirectory = fileSystem.Path.Combine(patientDirectory, directoryName);
            return woundDirectory;
        }
    }
}
