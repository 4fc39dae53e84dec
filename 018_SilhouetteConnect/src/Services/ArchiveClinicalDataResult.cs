namespace Silhouette.Connect.Services
{
    /// <summary>
    /// The outcome of <see cref="IClinicalDataHelper.ArchiveClinicalData"/>.
    /// </summary>
    public enum ArchiveClinicalDataResult
    {
        Success,
        ErrorDetachingDatabase,
        ErrorMovingFiles,
        ErrorDeletingExportedData,
    }
}
