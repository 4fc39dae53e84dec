using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Silhouette.Common.Sync;
using Silhouette.Connect.Authentication;

namespace Silhouette.Synchronisation.Implementation;

/// <summary>
/// Moves files between this device and the sync server over HTTP, each request carrying the signed-in user's access
/// token. Download addresses are relative to the server's base address.
/// </summary>
public sealed class SynchronisationWebClient : ISynchronisationWebClient
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(SynchronisationWebClient));

    /// <summary>
    /// Null or empty means no proxy.
    /// </summary>
    private readonly string proxyUrl;
    private readonly IAuthenticationManager authenticationManager;

    public SynchronisationWebClient(string proxyUrl, IAuthenticationManager authenticationManager)
    {
        this.proxyUrl = proxyUrl;
        this.authenticationManager = authenticationManager ?? throw new ArgumentNullException(nameof(authenticationManager));
    }

    public enum DownloadFilesResult
    {
        Success,
        FilesMissing,
    }

    public event EventHandler<BulkFileTransferProgressEventArgs> BulkFileTransferProgress;

    public event DownloadProgressChangedEventHandler DownloadProgressChanged;

    /// <summary>
    /// Downloads the files one after another. A file the server does not have (404) is reported to onFileDownload
    /// as missing and, unless treatMissingFilesAsErrors is set, the others still download; any other failure
    /// throws.
    /// </summary>
    public async Task<DownloadFilesResult> DownloadFilesTaskAsync(Uri baseUri, IReadOnlyList<FileDownloadDetails> files, CancellationToken cancellationToken,
        Action<FileDownloadDetails, DownloadFilesResult> onFileDownload = null, bool treatMissingFilesAsErrors = true)
    {
        // Stays Success unless some file is missing; once missing, it stays FilesMissing.
        var result = DownloadFilesResult.Success;
        for (int i = 0; i < files.Count; i++)
        {
            // Checked between files; cancelling during a file goes through DownloadAsync.
            cancellationToken.ThrowIfCancellationRequested();
            FileDownloadDetails file = files[i];
            var fileResult = DownloadFilesResult.Success;
            try
            {
                // No byte progress handler here: bulk downloads raise only
                // BulkFileTransferProgress.
                await DownloadAsync(baseUri, file, cancellationToken, null).ConfigureAwait(false);
            }
            catch (WebException exception) when ((exception.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // A missing file then stops the whole list, and the remaining files are not
                // downloaded.
                if (treatMissingFilesAsErrors)
                {
                    throw;
                }

                Log.WarnFormat("File not found on the server: '{0}'", file.FileUrl);
                fileResult = DownloadFilesResult.FilesMissing;
                result = DownloadFilesResult.FilesMissing;
            }

            // Called for every file, downloaded or missing, before its progress event.
            onFileDownload?.Invoke(file, fileResult);
            // Counts the file just handled. For example, the second of five gives 40 percent.
            BulkFileTransferProgress?.Invoke(this, new BulkFileTransferProgressEventArgs(i + 1, files.Count));
        }

        return result;
    }

    /// <summary>
    /// Posts each file to the upload handler, naming it by its server file name. A failed upload throws when the
    /// file must not fail silently, and is otherwise logged and skipped.
    /// </summary>
    public async Task UploadFilesTaskAsync(Uri uploadHandlerUrl, IReadOnlyList<FileUploadDetails> files, CancellationToken cancellationToken)
    {
        for (int i = 0; i < files.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            FileUploadDetails file = files[i];
            // Replaces any query already on the handler URL. For example, "a b.jpg" gives
            // "filename=a%20b.jpg".
            var uri = new UriBuilder(uploadHandlerUrl) { Query = "filename=" + Uri.EscapeDataString(file.ServerFilename) }.Uri;
            try
            {
                // One client per file, each with the token fetched when that file starts.
                using (WebClient client = await CreateClientAsync(cancellationToken).ConfigureAwait(false))
                using (cancellationToken.Register(client.CancelAsync))
                {
                    await client.UploadFileTaskAsync(uri, "POST", file.LocalFilename).ConfigureAwait(false);
                }

                // The local file is deleted only after a successful post.
                if (file.DeleteFileAfterSuccessfullTransfer)
                {
                    File.Delete(file.LocalFilename);
                }
            }
            catch (Exception exception) when (!cancellationToken.IsCancellationRequested && !file.FailSyncronisationIfTransferFails)
            {
                // Reached only when not cancelled and the file may fail; otherwise the exception
                // propagates.
                Log.Warn($"Upload of '{file.LocalFilename}' failed; continuing.", exception);
            }

            // Raised for skipped files too, so the count always reaches the total.
            BulkFileTransferProgress?.Invoke(this, new BulkFileTransferProgressEventArgs(i + 1, files.Count));
        }
    }

    public Task DownloadFileTaskAsync(Uri baseUri, FileDownloadDetails file, CancellationToken cancellationToken)
    {
        return DownloadAsync(baseUri, file, cancellationToken, DownloadProgressChanged);
    }

    /// <summary>
    /// Nothing to release, since every request makes and disposes its own WebClient.
    /// </summary>
    public void Dispose()
    {
    }

    private async Task DownloadAsync(Uri baseUri, FileDownloadDetails file, CancellationToken cancellationToken, DownloadProgressChangedEventHandler progress)
    {
        // Resolved against the base: with base ".../files/", "a/b.jpg" gives ".../files/a/b.jpg".
        // Without the trailing slash, "files" itself is replaced, and an absolute FileUrl ignores
        // the base.
        var uri = new Uri(baseUri, file.FileUrl);
        var directory = Path.GetDirectoryName(file.LocalFilename);
        // A bare file name has an empty directory, which Directory.CreateDirectory would reject.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        using (WebClient client = await CreateClientAsync(cancellationToken).ConfigureAwait(false))
        using (cancellationToken.Register(client.CancelAsync))
        {
            // Only single-file downloads report byte progress.
            if (progress != null)
            {
                client.DownloadProgressChanged += progress;
            }

            try
            {
                await client.DownloadFileTaskAsync(uri, file.LocalFilename).ConfigureAwait(false);
            }
            catch (WebException) when (cancellationToken.IsCancellationRequested)
            {
                // After CancelAsync, WebClient throws a WebException; it is turned into a
                // cancellation so callers can tell it from a server error.
                throw new OperationCanceledException(cancellationToken);
            }
        }
    }

    private async Task<WebClient> CreateClientAsync(CancellationToken cancellationToken)
    {
        // The token is fetched before the client is created, so a failure here leaves no client to
        // dispose.
        string accessToken = await authenticationManager.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
        var client = new WebClient();
        if (!string.IsNullOrEmpty(proxyUrl))
        {
            // The true argument bypasses the proxy for local addresses.
            client.Proxy = new WebProxy(proxyUrl, true);
        }

        // Without a token, the request is sent with no Authorization header.
        if (!string.IsNullOrEmpty(accessToken))
        {
            client.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
        }

        return client;
    }
}
