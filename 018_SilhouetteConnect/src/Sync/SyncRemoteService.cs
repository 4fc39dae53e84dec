using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Api.IdGeneration;
using Silhouette.Common;
using Silhouette.Common.Sync;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Sync.SoapServices;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Synchronisation.DataTypes;
using Silhouette.Synchronisation.Implementation;
using Newtonsoft.Json;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// A service which allows the sync process to communicate with a remote host over necessary
    /// channels (SOAP and HTTP).
    /// </summary>
    public class SyncRemoteService : ISyncRemoteService
    {
        private readonly ISyncSoapService soapService;
        private readonly IDownloadedDatabaseVerifier downloadedDatabaseVerifier;
        private readonly IConnectDirectoryManager directoryManager;
        private readonly IImageCaptureStatusRepository imageCaptureStatusRepository;
        private readonly ISynchronisationWebClientFactory webClientFactory;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IAuthenticationManager authenticationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncRemoteService" /> class.
        /// </summary>
        /// <param name="webClientFactory">The web client factory.</param>
        /// <param name="httpClientFactory">The HTTP client factory.</param>
        /// <param name="authenticationManager">Authentication manager.</param>
        /// <param name="soapService">The soap service.</param>
        /// <param name="downloadedDatabaseVerifier">A mechanism to verify downloaded database integrity.</param>
        /// <param name="directoryManager">The directory manager.</param>
        /// <param name="imageCaptureStatusRepository">The repository for setting image capture state</param>
        /// <exception cref="ArgumentNullException"></exception>
        public SyncRemoteService(
            ISynchronisationWebClientFactory webClientFactory, IHttpClientFactory httpClientFactory, IAuthenticationManager authenticationManager,
            ISyncSoapService soapService, IDownloadedDatabaseVerifier downloadedDatabaseVerifier, IConnectDirectoryManager directoryManager, IImageCaptureStatusRepository imageCaptureStatusRepository)
        {
            this.soapService = soapService ?? throw new ArgumentNullException(nameof(soapService));
            this.downloadedDatabaseVerifier = downloadedDatabaseVerifier ?? throw new ArgumentNullException(nameof(downloadedDatabaseVerifier));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.imageCaptureStatusRepository = imageCaptureStatusRepository ??
                                                throw new ArgumentNullException(nameof(imageCaptureStatusRepository));
            this.webClientFactory = webClientFactory ?? throw new ArgumentNullException(nameof(webClientFactory));
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.authenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
        }

        /// <summary>
        /// Make an initial connection to the server.
        /// </summary>
        /// <param name="connectionDetails">The connection details for the remote host.</param>
        /// <param name="softwareVersion">The software version of this device.</param>
        /// <param name="cancellationToken"> Allows async call to be cancelled.</param>
        /// <returns> The sync result.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<SyncLoginResult> Login(SyncConnectionDetails connectionDetails, Version softwareVersion, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (softwareVersion == null)
            {
                throw new ArgumentNullException(nameof(softwareVersion));
            }

            var contactMessage = new ContactMessage
            {
                DeviceType = DeviceType.LIQUIDAUDITOR,
                SoftwareVersion = softwareVersion.ToString()
            };
            return soapService.Login(connectionDetails, contactMessage, cancellationToken);
        }

        /// <summary>
        /// Requests one generated identifier per entry, one POST at a time, and writes each result
        /// back into the entry it was given, so the caller reads the identifiers off its own list.
        /// An empty sequence still needs an access token but sends nothing.
        /// </summary>
        public async Task GetAutoGeneratedIDs(IEnumerable<GeneratedIdDto> attributeIdsToAutoGenerate, CancellationToken cancellationToken)
        {
            HttpClient client = httpClientFactory.CreateClient();

            cancellationToken.ThrowIfCancellationRequested();

            // The token is fetched before any request so that a device with no token fails with
            // SyncUnauthorizedException instead of sending unauthenticated calls.
            string? accessToken = await authenticationManager.GetAccessTokenAsync(cancellationToken);
            if (!string.IsNullOrEmpty(accessToken))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            else
            {
                throw new SyncUnauthorizedException();
            }

            // The URL is built once per call from the machine's root URL; every entry is posted to
            // the same endpoint.
            string autoGenerateIDsBaseUrl = MachineSettings.GetRootUrl() + "/api/v4/generate-id";
            foreach (GeneratedIdDto attributeIdToAutoGenerate in attributeIdsToAutoGenerate)
            {
                // Get a Generated ID from the cloud for each attribute requiring it.
                StringContent stringContent = new(JsonConvert.SerializeObject(attributeIdToAutoGenerate), Encoding.UTF8, "application/json");
                // ConfigureAwait(true) resumes on the captured context, which matters when this is
                // called from the Windows Forms thread.
                GeneratedIdDto? generatedIdDto = await client.PostAsync<GeneratedIdDto>(autoGenerateIDsBaseUrl, stringContent, cancellationToken).ConfigureAwait(true);

                // A null reply would throw here; entries already updated keep their new
                // identifiers, so a failure part way leaves the list partly filled.
                attributeIdToAutoGenerate.GeneratedId = generatedIdDto!.GeneratedId;
            }
        }

        /// <summary>
        /// Uploads the files to the remote server.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="filesToUpload">The files to upload.</param>
        /// <param name="progressUpdate">The progress update.</param>
        /// <param name="cancellationToken">Allows async call to be cancelled.</param>
        /// <returns> A task that completes when the transfer is complete.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task UploadFiles(SyncConnectionDetails connectionDetails, IReadOnlyList<FileUploadDetails> filesToUpload, ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (filesToUpload == null)
            {
                throw new ArgumentNullException(nameof(filesToUpload));
            }
            if (progressUpdate == null)
            {
                throw new ArgumentNullException(nameof(progressUpdate));
            }

            // With nothing to upload no web client is created and no progress is reported.
            if (!filesToUpload.Any())
            {
                return;
            }

            using ISynchronisationWebClient client = webClientFactory.Create(connectionDetails);

            // The percentage is truncated to an int, so 99.9 reports as 99.
            client.BulkFileTransferProgress += (sender, args) => progressUpdate((int)args.PercentComplete);

            await client.UploadFilesTaskAsync(connectionDetails.UploadHandlerUri, filesToUpload, cancellationToken);
        }

        /// <summary>
        /// Downloads the files from the remote server.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="filesToDownload">The files to download.</param>
        /// <param name="progressUpdate">The progress update.</param>
        /// <param name="cancellationToken">Allows async call to be cancelled.</param>
        /// <returns> A task that, when complete, represents the file transfer result.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<SyncStepResult> DownloadFiles(SyncConnectionDetails connectionDetails, IReadOnlyList<FileDownloadDetails> filesToDownload, ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (filesToDownload == null)
            {
                throw new ArgumentNullException(nameof(filesToDownload));
            }
            if (progressUpdate == null)
            {
                throw new ArgumentNullException(nameof(progressUpdate));
            }

            // Should never happen, but if given no files to download, we have succeeded.
            if (!filesToDownload.Any())
            {
                return SyncStepResult.Succeeded;
            }

            using ISynchronisationWebClient client = webClientFactory.Create(connectionDetails);

            client.BulkFileTransferProgress += (sender, args) => progressUpdate((int)args.PercentComplete);

            // Passing OnFileDownloaded records each image's availability as it arrives; the false
            // argument differs from the system file download, which passes true and no callback.
            var result = await client.DownloadFilesTaskAsync(connectionDetails.BaseUri, filesToDownload, cancellationToken, OnFileDownloaded, false);
            // Missing files only log a warning and the step still succeeds; the per-file state set
            // in OnFileDownloaded is what marks the missing images.
            if (result != SynchronisationWebClient.DownloadFilesResult.Success)
            {
                Log.Warn("Step download files: Some files missing");
            }
            return SyncStepResult.Succeeded;
        }

        /// <summary>
        /// Only image files with an id update the image capture state; other files and images
        /// without an id are skipped, the latter with a warning.
        /// </summary>
        private void OnFileDownloaded(FileDownloadDetails file, SynchronisationWebClient.DownloadFilesResult result)
        {
            if (file.Type != FileTransferType.Image)
            {
                return;
            }

            if (!file.Id.HasValue)
            {
                Log.WarnFormat("Missing file id for file {0}", file.FileUrl);
                return;
            }

            // A repository failure is logged and swallowed so one bad image does not abort the
            // rest of the download.
            try
            {
                ImageCaptureState state = result == SynchronisationWebClient.DownloadFilesResult.Success
                    ? ImageCaptureState.AvailableLocally
                    : ImageCaptureState.Missing;

                imageCaptureStatusRepository.SetImageCaptureState(file.Id.Value, state);
            }
            catch (Exception ex)
            {
                Log.Error($"Error setting state for image '{file.Id.Value}'", ex);
            }
        }

        /// <summary>
        /// Gets the system files to download, if any.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="softwareVersion">The software version.</param>
        /// <param name="cancellationToken">Allows async call to be cancelled.</param>
        /// <returns> The sync result.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<SyncSoapServiceResult> GetSystemFilesToDownload(SyncConnectionDetails connectionDetails, Version softwareVersion, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (softwareVersion == null)
            {
                throw new ArgumentNullException(nameof(softwareVersion));
            }

            var requestMessage = new FileTransferListMessage
            {
                SoftwareVersion = softwareVersion.ToString()
            };

            return soapService.Process(connectionDetails, requestMessage, cancellationToken);
        }

        /// <summary>
        /// Downloads a set of system files using the given list of pre-defined data structures.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="filesToDownload">The files to download.</param>
        /// <param name="progressUpdate">The progress.</param>
        /// <param name="cancellationToken">Allows async call to be cancelled.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<SyncStepResult> DownloadSystemFiles(SyncConnectionDetails connectionDetails, IReadOnlyList<FileDownloadDetails> filesToDownload, ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (filesToDownload == null)
            {
                throw new ArgumentNullException(nameof(filesToDownload));
            }

            // Should never happen, but if given no files to download, we have succeeded.
            if (!filesToDownload.Any())
            {
                return SyncStepResult.Succeeded;
            }

            using ISynchronisationWebClient client = webClientFactory.Create(connectionDetails);

            client.BulkFileTransferProgress += (sender, args) => progressUpdate((int)args.PercentComplete);

            var result = await client.DownloadFilesTaskAsync(connectionDetails.BaseUri, filesToDownload, cancellationToken, null, true);
            if (result != SynchronisationWebClient.DownloadFilesResult.Success)
            {
                return SyncStepResult.Unsuccessful;
            }

            return SyncStepResult.Succeeded;
        }

        /// <summary>
        /// Downloads the database from the remote host.
        /// </summary>
        /// <param name="connectionDetails">The connection details.</param>
        /// <param name="databaseDetails">The database details.</param>
        /// <param name="progress">An action which is possible to update progress on.</param>
        /// <param name="cancellationToken">Allows async call to be cancelled.</param>
        /// <returns> A task that, when complete, represents the downloaded database file.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<FileInfo> DownloadDatabase(SyncConnectionDetails connectionDetails, DownloadDatabaseDetails databaseDetails, ProgressUpdate progress, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (databaseDetails == null)
            {
                throw new ArgumentNullException(nameof(databaseDetails));
            }
            if (progress == null)
            {
                throw new ArgumentNullException(nameof(progress));
            }

            // A fresh GUID name keeps each download from overwriting an earlier partial file in
            // the sync folder.
            string downloadedZipFile = Path.Combine(directoryManager.SyncFolder, $"{Guid.NewGuid()}.tmp");

            var details = new FileDownloadDetails(
                FileTransferType.Database,
                databaseDetails.DownloadUrl,
                downloadedZipFile,
                null);

            using (ISynchronisationWebClient client = webClientFactory.Create(connectionDetails))
            {
                client.DownloadProgressChanged += (sender, args) =>
                {
                    // A TotalBytesToReceive of -1 means the server sent no length, so the expected
                    // size from the database details is used instead.
                    var totalDownloadSize = args.TotalBytesToReceive == -1 ? databaseDetails.FileSize : args.TotalBytesToReceive;

                    // Example: 512 of 1024 bytes gives 50; clamping keeps the value within 0 to
                    // 100 if the reported size is smaller than what arrives. A total of 0 would
                    // divide by zero.
                    int percentage = ((int)(args.BytesReceived * 100 / totalDownloadSize)).Clamp(0, 100);

                    progress(percentage);
                };

                await client.DownloadFileTaskAsync(connectionDetails.BaseUri, details, cancellationToken);
            }

            var downloadedFileInfo = new FileInfo(downloadedZipFile);

            // The file is verified against the expected details before being returned; a failed
            // check stops the caller from using it.
            downloadedDatabaseVerifier.Verify(downloadedFileInfo, databaseDetails);
            return downloadedFileInfo;
        }

        /// <summary>
        /// Synchronizes the database with the remote host using the requested parameters.
        /// </summary>
        /// <param name="connectionDetails">The connection details for the remote host.</param>
        /// <param name="syncRequest">The sync request.</param>
        /// <param name="uploadedDatabase">The file and backup name of the database we've uploaded for the server to sync with.</param>
        /// <param name="cancellationToken">Allows async call to be cancelled.</param>
        /// <returns> The sync result.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Task<SyncSoapServiceResult> SyncDatabase(SyncConnectionDetails connectionDetails, SyncRequest syncRequest, UploadedDatabaseDetails uploadedDatabase, CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (syncRequest == null)
            {
                throw new ArgumentNullException(nameof(syncRequest));
            }
            if (uploadedDatabase == null)
            {
                throw new ArgumentNullException(nameof(uploadedDatabase));
            }

            // DownloadOnly is YES when no database was uploaded, so the server sends its database
            // back without merging a local one.
            var requestMessage = new SyncMessage
            {
                SoftwareVersion = syncRequest.SoftwareVersion.ToString(),
                ZipFileName = uploadedDatabase.ZipFile,
                Hash = uploadedDatabase.ZipFileHash,
                DatabaseName = uploadedDatabase.DatabaseBackupName,
                PatientsToDownload = syncRequest.PatientIds.ToArray(),
                DeviceType = DeviceType.LIQUIDAUDITOR,
                DeviceId = syncRequest.DeviceId,
                DeviceIdentifier = syncRequest.DeviceIdentifier,
                DownloadOnly = uploadedDatabase.HasDatabase ? new Silhouette.Synchronisation.DataTypes.BOOL(false) : new Silhouette.Synchronisation.DataTypes.BOOL(true),
                DownloadRemovedPatients = syncRequest.DownloadRemovedPatients
            };
            return soapService.Process(connectionDetails, requestMessage, cancellationToken);
        }
    }
}
