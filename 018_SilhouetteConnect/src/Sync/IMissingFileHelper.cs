namespace Silhouette.Connect.Sync
{
    using System;
    using System.Collections.Generic;
    using Silhouette.Common.Sync;

    /// <summary>
    /// Lists the clinical files that are referenced by the database but missing on disk.
    /// </summary>
    public interface IMissingFileHelper
    {
        List<FileDownloadDetails> GetMissingFilesList(ISet<Guid> imageIdsToDownload);
    }
}
