using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using Silhouette.Api.IdGeneration;
using Silhouette.Common;
using Silhouette.Common.Sync;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Infrastructure.Factories;
using Silhouette.Connect.Initialization;
using Silhouette.Connect.Properties;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Settings;
using Silhouette.Shared.Util;

namespace Silhouette.Connect.Sync
{
  public class SyncLocalService : ISyncLocalService
  {
    private readonly IClientDatabaseMaintenanceFactory databaseMaintenanceFactory;
    private readonly IDataAccessLayerInitialization dataAccessLayerInitialization;
    private readonly IConnectDirectoryManager directoryManager;
    private readonly IFileSystem fileSystem;
    /// <summary>
    /// Retries a restore only on SqlException, up to two extra times (three attempts in all),
    /// waiting 1 s and then 2 s. Each failure is logged before the retry. Any other exception type
    /// goes straight to the caller.
    /// </summary>
    private readonly RetryPolicy restoreDbPolicy;
    private readonly IMissingFileHelper missingFileHelper;
    private readonly IImageCaptureStatusRepository imageCaptureStatusRepository;

    public SyncLocalService(
      IClientDatabaseMaintenanceFactory databaseMaintenance,
      IDataAccessLayerInitialization dataAccessLayerInitialization,
      IConnectDirectoryManager directoryManager,
      IFileSystem fileSystem,
      IMissingFileHelper missingFileHelper,
      IImageCaptureStatusRepository imageCaptureStatusRepository)
    {
      databaseMaintenanceFactory = databaseMaintenance ?? throw new ArgumentNullException("databaseMaintenance");
      this.dataAccessLayerInitialization = dataAccessLayerInitialization ?? throw new ArgumentNullException("dataAccessLayerInitialization");
      this.directoryManager = directoryManager ?? throw new ArgumentNullException("directoryManager");
      this.fileSystem = fileSystem ?? throw new ArgumentNullException("fileSystem");
      this.missingFileHelper = missingFileHelper ?? throw new ArgumentNullException("missingFileHelper");
      this.imageCaptureStatusRepository = imageCaptureStatusRepository ?? throw new ArgumentNullException("imageCaptureStatusRepository");
      this.restoreDbPolicy = Policy.Handle<SqlException>().WaitAndRetry(2, (attempt) => TimeSpan.FromSeconds(attempt), (exception, _) => Log.Error("Error restoring database", exception));
    }

    /// <summary>
    /// Modified files that no longer exist on disk are logged and left out. Log files are listed
    /// even when the database is not initialised.
    /// </summary>
    public IReadOnlyList<FileUploadDetails> GetFilesToUpload()
    {
      var result = new List<FileUploadDetails>();

      if (DatabaseInitialiser.Initialised)
      {
        var modifiedFilesList = ModifiedFilesHelper.GetModifiedFilesList();

        foreach (FileUploadDetails modifiedFile in modifiedFilesList)
        {
          if (fileSystem.File.Exists(modifiedFile.LocalFilename))
          {
            result.Add(modifiedFile);
          }
          else
          {
            Log.WarnFormat("File missing from SilhouetteConnect during sync. '{0}'", modifiedFile.LocalFilename);
          }
        }

        // Unlike the modified files, the database backup zip is listed without checking that it
        // exists. Its upload name is a fresh GUID on every call.
        result.Add(new FileUploadDetails($"{Guid.NewGuid()}.zip", directoryManager.SyncUploadedDatabaseBackupZipPath, FileTransferType.DatabaseBackup));
      }

      // Log files are marked non-fatal, so a failed log upload does not fail the sync. Whether
      // each one is deleted after transfer is decided by its log file info.
      foreach (var logFileInfo in Log.FindLogFiles())
      {
        result.Add(new FileUploadDetails(logFileInfo.SuggestedFileName, logFileInfo.PhysicalFileName, FileTransferType.LogFile)
        {
          DeleteFileAfterSuccessfullTransfer = logFileInfo.RemoveAfterSyncronisation,
          FailSyncronisationIfTransferFails = false
        });
      }

      return result;
    }

    public IReadOnlyList<FileDownloadDetails> GetFilesToDownload(ISet<Guid> imageIdsToDownload)
    {
      if (imageIdsToDownload == null)
      {
        throw new ArgumentNullException("imageIdsToDownload");
      }

      var missingFileList = this.missingFileHelper.GetMissingFilesList(imageIdsToDownload);

      return missingFileList;
    }

    /// <summary>
    /// Replacing the database throws RestoreDatabaseException if the new backup cannot be restored.
    /// It carries true when the original database was put back and false when that restore also
    /// failed.
    /// </summary>
    public void ReplaceDatabase(string zipFilePath, string newDatabaseName)
    {
      if (zipFilePath == null)
      {
        throw new ArgumentNullException("zipFilePath");
      }

      DatabaseInitialiser.Deinitialise();

      // The zip is expected to hold a backup named after newDatabaseName. For example, "abc" gives
      // SyncFolder\abc.bak.
      string newDatabaseBackupPath = Path.Combine(directoryManager.SyncFolder, newDatabaseName + ".bak");

      // ZipFile.ExtractToDirectory throws IOException if an extracted file already exists, so a
      // leftover backup of the same name is removed first.
      if (fileSystem.File.Exists(newDatabaseBackupPath))
      {
        fileSystem.File.Delete(newDatabaseBackupPath);
      }

      System.IO.Compression.ZipFile.ExtractToDirectory(zipFilePath, directoryManager.SyncFolder);

      bool newDatabaseRestore = RestoreNewDatabase(newDatabaseBackupPath);

      // RestoreOriginalDatabase always ends by throwing, so this method returns normally only when
      // the new database restored.
      if (!newDatabaseRestore)
      {
        RestoreOriginalDatabase();
      }
    }

    /// <summary>
    /// A null or empty hash skips the content check, so the result then only says whether the file
    /// exists. The hash is compared as an exact, case-sensitive string.
    /// </summary>
    public bool IsSystemFilePresent(FileTransferType systemFileType, string serverUrl, string sha256HashOfFileContents)
    {
      string systemFileLocation = this.SystemFileLocation(systemFileType, serverUrl);

      var fileExists = fileSystem.File.Exists(systemFileLocation);

      if (fileExists && !string.IsNullOrEmpty(sha256HashOfFileContents))
      {
        fileExists = FileUtil.CalculateSHA256HashOfFileContents(systemFileLocation) == sha256HashOfFileContents;
      }

      return fileExists;
    }

    public void SaveSystemFile(FileTransferType systemFileType, string serverUrl, string tempFileName)
    {
      string systemFileLocation = this.SystemFileLocation(systemFileType, serverUrl);

      // The file is moved before the type switch, so it is already in place when organisation
      // settings are reloaded.
      MoveFile(tempFileName, systemFileLocation);

      // Only organisation settings need a reload after saving. The other supported types need no
      // further action here.
      switch (systemFileType)
      {
        case FileTransferType.OrganisationSetting:
          OrganisationSettings.Reload();
          break;
        case FileTransferType.AssessmentReportTemplate:
        case FileTransferType.SupportStatement:
        case FileTransferType.CustomFile:
        case FileTransferType.CompanyLogo:
        case FileTransferType.OutlineModel:
          break;
        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// The token only stops the cleanup from starting if it is cancelled before the task runs. Once
    /// running, the cleanup cannot be cancelled.
    /// </summary>
    public Task RemoveSurplusFiles(CancellationToken cancellationToken)
    {
      return Task.Run(
        () =>
        {
          SurplusFileCleanup fileCleanup = new SurplusFileCleanup(directoryManager, this.fileSystem);

          fileCleanup.RemoveSurplusFiles();
        },
        cancellationToken);
    }

    /// <summary>
    /// Each delete is best-effort. Organisation settings, outline models and custom files are left
    /// in place.
    /// </summary>
    public void DeleteSyncedSystemFiles()
    {
      FileUtil.DeleteFileBestEffort(directoryManager.GetCustomerLogoPath());
      FileUtil.DeleteFileBestEffort(directoryManager.GetSupportStatementTextPath());

      string reportTemplateDirectory = directoryManager.GetReportTemplateDirectory();

      // Only *.xml templates are removed, and the directory itself stays. This check uses
      // System.IO directly rather than the injected file system.
      if (Directory.Exists(reportTemplateDirectory))
      {
        var reportTemplateXmlFiles = Directory.GetFiles(reportTemplateDirectory, "*.xml");

        foreach (var templateFile in reportTemplateXmlFiles)
        {
          FileUtil.DeleteFileBestEffort(templateFile);
        }
      }
    }

    /// <summary>
    /// Returns an empty string when the database is not initialised. Otherwise it returns the name
    /// of the .bak entry inside the zip at SyncUploadedDatabaseBackupZipPath.
    /// </summary>
    public string BackupAndCompressClientDatabaseToTempFilePath()
    {
      if (!DatabaseInitialiser.Initialised)
      {
        return string.Empty;
      }

      // ZipFile.CreateFromDirectory throws if the destination zip already exists, so the backup
      // and zip from the last run are deleted first.
      FileUtil.DeleteFileBestEffort(directoryManager.SyncUploadedDatabaseBackupPath);
      FileUtil.DeleteFileBestEffort(directoryManager.SyncUploadedDatabaseBackupZipPath);

      IClientDatabaseMaintenance maintenance = this.databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

      if (!maintenance.DatabaseFilesExist())
      {
        throw new InvalidOperationException("Unable to take a backup because file does not exist.");
      }

      // Non-clustered indexes are disabled before the backup. RestoreDatabaseImpl rebuilds them
      // after a restore.
      maintenance.DisableNonClusteredIndexes();
      maintenance.BackupDatabase(directoryManager.SyncUploadedDatabaseBackupPath);

      // The backup is copied under a new GUID name into a fresh temp directory, so the zip holds
      // exactly that one entry. The temp directory is then deleted recursively.
      string tempDirectory = Path.Combine(directoryManager.SyncFolder, Guid.NewGuid().ToString());
      Directory.CreateDirectory(tempDirectory);
      string fileName = Guid.NewGuid() + ".bak";
      File.Copy(directoryManager.SyncUploadedDatabaseBackupPath, Path.Combine(tempDirectory, fileName));
      System.IO.Compression.ZipFile.CreateFromDirectory(tempDirectory, directoryManager.SyncUploadedDatabaseBackupZipPath);
      Directory.Delete(tempDirectory, true);

      return fileName;
    }

    /// <summary>
    /// Outline models are downloaded only when no file for the URL's last path segment exists
    /// locally. Every other type is always downloaded.
    /// </summary>
    public bool ShouldDownloadFile(FileDownloadDetails fileDownloadDetails)
    {
      if (fileDownloadDetails.Type == FileTransferType.OutlineModel)
      {
        string startingPath = SystemFileLocation(FileTransferType.OutlineModel, fileDownloadDetails.FileUrl);
        return !this.fileSystem.File.Exists(startingPath);
      }

      return true;
    }

    public IReadOnlyList<Guid> GetImagesRequestedForDownload()
    {
      if (!DatabaseInitialiser.Initialised)
      {
        return Array.Empty<Guid>();
      }

      var images = this.imageCaptureStatusRepository.GetImageCaptureIdsInState(ImageCaptureState.DownloadRequested);

      // The comma-separated ID string is built only when debug logging is enabled.
      if (Log.IsDebugEnabled)
      {
        Log.DebugFormat("User requested image ids: {0}", images.ToCommaSeparatedString(ListExtensions.Quote.Single));
      }

      return images;
    }

    /// <summary>
    /// Maps a system file type and its server URL to a local path. It returns null when an
    /// assessment report template URL cannot be split or a custom file key has no record, and
    /// throws ApplicationException for any other type.
    /// </summary>
    private string SystemFileLocation(FileTransferType systemFileType, string serverUrl)
    {
      switch (systemFileType)
      {
        case FileTransferType.OrganisationSetting:
          return directoryManager.OrganisationSettingsFilePath;
        case FileTransferType.AssessmentReportTemplate:
          // TrySplitUrl gives the template's GUID as text. The transfer type it also returns is
          // not used.
          var transferTypeDescription = FileDownloadUrlGenerator.TrySplitUrl(serverUrl, out FileTransferType unusedType, out string guidString);

          if (transferTypeDescription)
          {
            // new Guid throws FormatException if the split string is not a valid GUID.
            return directoryManager.GetAssessmentReportTemplatePath(new Guid(guidString));
          }

          Log.ErrorFormat("Invalid assessment report template file sync url received. Url: '{0}'", serverUrl);
          return null;

        case FileTransferType.SupportStatement:
          return directoryManager.GetSupportStatementTextPath();

        case FileTransferType.CompanyLogo:
          return directoryManager.GetCustomerLogoPath();
        case FileTransferType.OutlineModel:

          // Get the model file name.
          string fileName = serverUrl.Split('/').Last();
          // For example, a URL ending in "/models/leg.obj" resolves to the outline model path for
          // "leg.obj".
          return directoryManager.GetOutlineModelFilePath(fileName);

        case FileTransferType.CustomFile:

          // Get the custom file key.
          string customFileKey = serverUrl.Split('/').Last();

          // The last URL segment is a key that is looked up in the database, and the stored
          // filename becomes the local name.
          CustomFile file = CustomFile.GetByKey(customFileKey);
          if (file == null)
          {
            return null;
          }

          return directoryManager.GetCustomFilePath(file.Filename);
      }

      throw new ApplicationException("Unknown System File Type");
    }

    private static void MoveFile(string srcFilename, string destFilename)
    {
      // The copy overwrites any existing destination. The source is deleted only after the copy
      // succeeds, so a failed copy leaves the temp file in place. A null destination makes
      // File.Copy throw.
      File.Copy(srcFilename, destFilename, true);

      System.IO.File.Delete(srcFilename);
    }

    /// <summary>
    /// Restores the backup at SyncUploadedDatabaseBackupPath under the retry policy. The method
    /// always throws: RestoreDatabaseException(false) if every attempt fails, otherwise
    /// RestoreDatabaseException(true).
    /// </summary>
    private void RestoreOriginalDatabase()
    {
      try
      {
        this.restoreDbPolicy.Execute(() =>
        {
          this.RestoreDatabaseImpl(directoryManager.SyncUploadedDatabaseBackupPath);
          Log.Info("Restored the original database");
        });
      }
      catch (Exception e)
      {
        Log.Error("Failed to restore the original database", e);
        throw new RestoreDatabaseException(false);
      }

      throw new RestoreDatabaseException(true);
    }

    /// <summary>
    /// Returns false instead of throwing once the retry policy gives up or another exception
    /// occurs, so ReplaceDatabase can fall back.
    /// </summary>
    private bool RestoreNewDatabase(string newDatabaseBackupPath)
    {
      try
      {
        this.restoreDbPolicy.Execute(() =>
        {
          this.RestoreDatabaseImpl(newDatabaseBackupPath);
          Log.Info("Restored new synced database");
        });

        return true;
      }
      catch (Exception e)
      {
        Log.Error("Failed to restore downloaded sync database", e);
      }

      return false;
    }

    /// <summary>
    /// Deinitialises the data layer before the restore, since the database is being replaced
    /// underneath it, and reinitialises it only after the restore succeeds.
    /// </summary>
    private void RestoreDatabaseImpl(string databaseBackupFilePath)
    {
      Log.Info("Replacing database");

      DatabaseInitialiser.Deinitialise();

      IClientDatabaseMaintenance maintenance = this.databaseMaintenanceFactory.Create(ClientDatabaseType.Current);

      maintenance.RestoreDatabase(databaseBackupFilePath);

      var databaseStatus = maintenance.GetDatabaseStatus();

      // A restored database that is not Online is dropped. The SyncException is not a
      // SqlException, so the retry policy does not retry it.
      if (databaseStatus != DatabaseStatus.Online)
      {
        var msg = $"Restored database is not online. Status: '{databaseStatus}'";

        Log.Info(msg);

        maintenance.DropDatabaseIfExists(true);

        throw new SyncException(msg);
      }

      // This pairs with DisableNonClusteredIndexes, called before every backup, so the restored
      // copy gets its indexes back.
      maintenance.RebuildNonClusteredIndexes();

      this.dataAccessLayerInitialization.InitialiseIfRequired();
    }

    public IReadOnlyList<GeneratedIdPatientNoteInfo> GetPatientNotesToAutoGenerate()
    {
      if (!DatabaseInitialiser.Initialised)
      {
        Log.Info("Database is not initialised.");
        return new List<GeneratedIdPatientNoteInfo>();
      }

      var autoGenerateIdsPatientNoteInfo = new List<GeneratedIdPatientNoteInfo>();

      var sql = $@"SELECT distinct p.id, p.domainId, pn.id AS patientNoteId, at.attributeTypeKey, at.id AS attributeTypeId
                   FROM Patient p
                   JOIN PatientNote pn ON pn.patientFk = p.id AND pn.isDeleted = 0
                   JOIN PatientAttribute pa ON pa.patientNoteFk = pn.id AND pa.isDeleted = 0
                   JOIN AssessmentTypeVersion atv ON atv.id = pn.assessmentTypeVersionFk AND atv.isDeleted = 0
                   JOIN AttributeSetAssessmentTypeVersion asatv ON asatv.assessmentTypeVersionFk = atv.id AND asatv.isDeleted = 0
                   JOIN AttributeSet aset ON aset.id = asatv.attributeSetFk AND aset.isDeleted = 0
                   JOIN AttributeType at ON at.attributeSetFk = aset.id AND at.isDeleted = 0
                   WHERE p.ModSyncState = {(int)ModSyncState.Changed} AND p.isDeleted = 0 AND at.isIdAutoGenerated = 1
				           AND
                   (
                     (at.attributeTypeKey = '{PatientAttributeTypes.PatientId}' AND p.domainId='')
                     OR
                     (at.attributeTypeKey != '{PatientAttributeTypes.PatientId}' AND pa.value='')
                   )";

      using (DataTable results = Database.Instance.ExecuteQuery(new SqlCommand(sql)))
      {
        // attributeTypeKey is read as a Guid, so the key column must hold GUID values.
        var generatedIdPatientNoteInfoList = results
                                            .AsEnumerable()
                                            .Select(r => new
                                            {
                                              PatientId = r.Field<Guid>("id"),
                                              PatientDomainId = r.Field<string>("domainId"),
                                              PatientNoteId = r.Field<Guid>("patientNoteId"),
                                              AttributeTypeKey = r.Field<Guid>("attributeTypeKey"),
                                              AttributeTypeId = r.Field<Guid>("attributeTypeId")
                                            }).ToList();

        // Each row becomes one entry whose GeneratedIdDto has an empty ID, ready to be filled
        // before UpdatePatientNotesGeneratedIds is called.
        generatedIdPatientNoteInfoList.ForEach(e => autoGenerateIdsPatientNoteInfo.Add(new GeneratedIdPatientNoteInfo(new GeneratedIdDto(e.AttributeTypeId, string.Empty), e.PatientId, e.PatientNoteId, e.AttributeTypeKey, e.PatientDomainId)));

        return autoGenerateIdsPatientNoteInfo;
      }
    }

    public void UpdatePatientNotesGeneratedIds(IEnumerable<GeneratedIdPatientNoteInfo> generatedIdsPatientNoteInfo)
    {
      foreach (var generatedIdPatientNoteInfo in generatedIdsPatientNoteInfo)
      {
        if (generatedIdPatientNoteInfo.AttributeTypeKey == PatientAttributeTypes.PatientId)
        {
          // This check uses the domainId captured by the query, not the patient reloaded on the
          // next line.
          if (generatedIdPatientNoteInfo.PatientDomainId == string.Empty)
          {
            var patient = Patient.Load(generatedIdPatientNoteInfo.PatientId);
            Log.Info("Setting domain Id: " + generatedIdPatientNoteInfo.GeneratedId + " for patient: " + patient.FirstName + ".");
            patient.Row.domainId = generatedIdPatientNoteInfo.GeneratedId;
            patient.Save(false);
          }
        }
        else
        {
          // Only the first attribute on the note that has this type and an empty value is filled.
          // If it was filled since the query, the entry is skipped.
          var patientAttribute = PatientAttribute.SelectByPatientNote(generatedIdPatientNoteInfo.PatientNoteId)
                              .FirstOrDefault(pa => pa.attributeTypeFk == generatedIdPatientNoteInfo.AttributeTypeId && pa.Row.value == string.Empty);
          if (patientAttribute == null)
          {
            continue;
          }

          Log.Info(string.Format("Setting value for: {0} for patient attribute: {1}.", generatedIdPatientNoteInfo.GeneratedId, patientAttribute.Id));
          patientAttribute.value = generatedIdPatientNoteInfo.GeneratedId;
          patientAttribute.Save(false);
        }
      }
    }

    public IReadOnlyList<GeneratedIdAssessmentNoteInfo> GetAssessmentNotesToAutogenerate()
    {
      if (!DatabaseInitialiser.Initialised)
      {
        Log.Info("Database is not initialised.");
        return new List<GeneratedIdAssessmentNoteInfo>();
      }

      var autoGenerateIdsPatientNoteInfo = new List<GeneratedIdAssessmentNoteInfo>();

      var sql = $@"SELECT s.id, at.id AS attributeTypeId
                   FROM Series s
                   JOIN WoundAttribute wa on wa.seriesFk = s.id
                   JOIN AttributeType at ON at.id = wa.attributeTypeFk
                   WHERE s.isDeleted = 0 AND wa.isDeleted = 0 AND at.isDeleted = 0
                   AND at.isIdAutoGenerated = 1 AND s.modSyncState = {(int)ModSyncState.Changed} AND wa.value = ''";

      using (DataTable results = Database.Instance.ExecuteQuery(new SqlCommand(sql)))
      {
        var generatedIdPatientNoteInfoList = results
                                            .AsEnumerable()
                                            .Select(r => new
                                            {
                                              SeriesId = r.Field<Guid>("id"),
                                              AttributeTypeId = r.Field<Guid>("attributeTypeId")
                                            }).ToList();

        // As with patient notes, each placeholder carries an empty ID for the caller to fill.
        generatedIdPatientNoteInfoList.ForEach(e => autoGenerateIdsPatientNoteInfo.Add(new GeneratedIdAssessmentNoteInfo(new GeneratedIdDto(e.AttributeTypeId, string.Empty), e.SeriesId)));

        return autoGenerateIdsPatientNoteInfo;
      }
    }

    public void UpdateAssessmentNotesGeneratedIds(IEnumerable<GeneratedIdAssessmentNoteInfo> generatedIdsAssessmentNoteInfo)
    {
      foreach (var generatedIdAssessmentNoteInfo in generatedIdsAssessmentNoteInfo)
      {
        var woundAttributeId = WoundAttribute.SelectBySeriesAndAttributeType(generatedIdAssessmentNoteInfo.SeriesId, generatedIdAssessmentNoteInfo.AttributeTypeId);
        var woundAttribute = WoundAttribute.Load(woundAttributeId);
        // The null-conditional covers a failed load. The ID is written only if the value is still
        // empty, so values set since the query are kept.
        if (woundAttribute?.value == string.Empty)
        {
          woundAttribute.value = generatedIdAssessmentNoteInfo.GeneratedId;
          woundAttribute.Save(false);
        }
      }
    }
  }
}
