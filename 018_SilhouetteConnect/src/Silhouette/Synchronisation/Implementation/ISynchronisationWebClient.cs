using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Common.Sync;
using SynchronisationWebClient = Silhouette.Synchronisation.Implementation.SynchronisationWebClient;

namespace Silhouette.Synchronisation.Implementation;

/// <summary>
/// An <see cref="ISynchronisationWebClient" /> that is responsible for providing file transfer capabilities to the Silhouette Central synchronisation process.
/// </summary>
public interface ISynchronisationWebClient : IDisposable
{
    /// <summary>
    /// Raised when a <see cref="Silhouette.Synchronisation.Implementation.ISynchronisationWebClient" /> has made progress in a bulk file 
    /// transfer operation, either an upload or download.
    /// </summary>
    event EventHandler<BulkFileTransferProgressEventArgs> BulkFileTransferProgress;

    /// <summary>
    /// Downloads the specified list of files asynchronously from the server using the provided base URI.
    /// </summary>
    /// <param name="baseUri">The root URI from which the files will be downloaded.</param>
    /// <param name="files">The details of the files to be downloaded.</param>
    /// <param name="cancellationToken">The token for the long-running operation to be able to be cancelled, if required.</param>
    /// <param name="onFileDownload">
    /// An action to be invoked after each file is downloaded, 
    /// with the file details and the download result.
    /// </param>
    /// <param name="treatMissingFilesAsErrors">Whether to treat missing files as errors and potentially enqueue them for retries.</param>
    /// <returns>
    /// A task that contains a <see cref="SynchronisationWebClient.DownloadFilesResult"/> indicating the result of the
    /// requests for resource downloads.
    /// </returns>
    Task<SynchronisationWebClient.DownloadFilesResult> DownloadFilesTaskAsync(Uri baseUri,
        IReadOnlyList<FileDownloadDetails> files, CancellationToken cancellationToken, Action<FileDownloadDetails, 
            SynchronisationWebClient.DownloadFilesResult> onFileDownload = null,
            bool treatMissingFilesAsErrors = true);

    /// <summary>
    /// Uploads a collection of files to the server.
    /// </summary>
    /// <param name="uploadHandlerUrl">The url to upload to</param>
    /// <param name="files">The collections of files to be uploaded</param>
    /// <param name="cancellationToken">The token for the long-running operation to be able to be cancelled, if required.</param>
    Task UploadFilesTaskAsync(Uri uploadHandlerUrl, IReadOnlyList<FileUploadDetails> files,
        CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously downloads a file from the server using the provided details.
    /// </summary>
    /// <param name="baseUri">The root URI from which the file will be downloaded.</param>
    /// <param name="file">The details of the file to be downloaded.</param>
    /// <param name="cancellationToken">The token for the long-running operation to be able to be cancelled, if required.</param>
    Task DownloadFileTaskAsync(Uri baseUri, FileDownloadDetails file, CancellationToken cancellationToken);

    /// <inheritdoc cref="System.Net.WebClient.DownloadProgressChanged"/>
    event DownloadProgressChangedEventHandler DownloadProgressChanged;
}
