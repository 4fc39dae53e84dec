/*
 * Declares the local side of synchronisation. It lists notes that need generated ids and writes
 * those ids back, and it lists the files to upload or download. It also checks for and saves
 * system files, and it replaces, backs up or compresses the client database.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Api.IdGeneration;
using Silhouette.Common.Sync;

namespace Silhouette.Connect.Sync;

public interface ISyncLocalService
{
    IReadOnlyList<GeneratedIdPatientNoteInfo> GetPatientNotesToAutoGenerate();
    void UpdatePatientNotesGeneratedIds(IEnumerable<GeneratedIdPatientNoteInfo> generatedIdsPatientNoteInfo);
    IReadOnlyList<GeneratedIdAssessmentNoteInfo> GetAssessmentNotesToAutogenerate();
    void UpdateAssessmentNotesGeneratedIds(
        IEnumerable<GeneratedIdAssessmentNoteInfo> generatedIdsAssessmentNoteInfo);
    IReadOnlyList<FileUploadDetails> GetFilesToUpload();
    IReadOnlyList<FileDownloadDetails> GetFilesToDownload(ISet<Guid> imageIdsToDownload);
    void ReplaceDatabase(string zipFilePath, string newDatabaseName);
    /// <summary>
    /// The hash parameter lets the presence check depend on the file contents as well as on the
    /// file type and server URL.
    /// </summary>
    bool IsSystemFilePresent(FileTransferType systemFileType, string serverUrl, string sha256HashOfFileContents);
    void SaveSystemFile(FileTransferType systemFileType, string serverUrl, string tempFileName);
    /// <summary>
    /// This is the only member of the interface that is asynchronous and takes a cancellation
    /// token.
    /// </summary>
    Task RemoveSurplusFiles(CancellationToken cancellationToken);
    void DeleteSyncedSystemFiles();
    string BackupAndCompressClientDatabaseToTempFilePath();
    bool ShouldDownloadFile(FileDownloadDetails fileDownloadDetails);
    IReadOnlyList<Guid> GetImagesRequestedForDownload();
}
