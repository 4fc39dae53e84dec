using System;

namespace Silhouette.Synchronisation.Implementation;

/// <summary>
/// Progress through a list of files being uploaded or downloaded.
/// </summary>
public class BulkFileTransferProgressEventArgs : EventArgs
{
    public BulkFileTransferProgressEventArgs(int filesTransferred, int totalFiles)
    {
        FilesTransferred = filesTransferred;
        TotalFiles = totalFiles;
    }

    public int FilesTransferred { get; }

    public int TotalFiles { get; }

    /// <summary>
    /// 0 to 100; an empty list counts as complete.
    /// </summary>
    public double PercentComplete => TotalFiles == 0 ? 100.0 : FilesTransferred * 100.0 / TotalFiles;
}
